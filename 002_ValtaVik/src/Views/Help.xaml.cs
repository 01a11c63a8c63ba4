/*
 * Help page that waits for its binding context to become a HelpViewModel, then hands that model's
 * support and debug sub-models to two child controls and registers itself as the model's view.
 * Selecting the second tab notifies the support model.
 */
using System;
using Syncfusion.XForms.TabView;
using ValtaVik.Controls;
using ValtaVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Help : CustomContentPage {
		public Help () : base (UpdateBottomNavBar.Hide) {
			InitializeComponent ();
			BindingContextChanged += Help_BindingContextChanged;
		}

		HelpViewModel ViewModel => BindingContext as HelpViewModel;

		void Help_BindingContextChanged (object sender, EventArgs e) {
			// Skips contexts that are null or not a HelpViewModel, leaving the child controls'
			// contexts unchanged.
			if (ViewModel is null) return;
			SupportControl.BindingContext = ViewModel.SupportViewModel;
			DiagnosticsControl.BindingContext = ViewModel.DebugViewModel;
			ViewModel.View = this;
		}

		void TabView_OnSelectionChanged (object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e) {
			// Index is zero-based, so this matches the second tab.
			if (e.Index == 1)
				ViewModel.SupportViewModel.OnBeingShown ();
		}
	}
}

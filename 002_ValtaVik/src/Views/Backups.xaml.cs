/*
 * Gives the bound BackupsViewModel a reference to this page through its View property each time
 * the binding context changes, and shows the popUp element declared in the XAML on request.
 */
using System;
using ValtaVik.ViewModels;
using ValtaVik.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Syncfusion.SfBusyIndicator.XForms;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.Buttons;

namespace ValtaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Backups : CustomContentPage
    {
        public Backups()
        {
            InitializeComponent();
            // Runs on every binding-context change, so a view model assigned later also receives
            // this page.
            BindingContextChanged += Backups_BindingContextChanged;
        }

        void Backups_BindingContextChanged(object sender, EventArgs e)
        {
            if (BindingContext != null)
            {
                (BindingContext as BackupsViewModel).View = this;
            }
        }

        public void ShowHelp()
        {
            popUp.Show(false);
        }
    }
}

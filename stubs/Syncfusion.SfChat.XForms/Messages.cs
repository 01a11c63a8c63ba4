// Stand-in for Syncfusion's chat message types (not served here): an author, and the text message
// that the chat shows and that SendMessageEventArgs carries.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Syncfusion.XForms.Chat
{
    public class Author : INotifyPropertyChanged
    {
        string _name;
        ImageSource _avatar;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged(); }
        }

        public ImageSource Avatar
        {
            get => _avatar;
            set { _avatar = value; OnPropertyChanged(); }
        }

        void OnPropertyChanged([CallerMemberName] string name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public interface IMessage
    {
        Author Author { get; set; }

        DateTime DateTime { get; set; }

        string Text { get; set; }
    }

    public abstract class MessageBase : IMessage, INotifyPropertyChanged
    {
        Author _author;
        DateTime _dateTime = DateTime.Now;
        string _text;

        public event PropertyChangedEventHandler PropertyChanged;

        public Author Author
        {
            get => _author;
            set { _author = value; OnPropertyChanged(); }
        }

        public DateTime DateTime
        {
            get => _dateTime;
            set { _dateTime = value; OnPropertyChanged(); }
        }

        public string Text
        {
            get => _text;
            set { _text = value; OnPropertyChanged(); }
        }

        protected void OnPropertyChanged([CallerMemberName] string name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public class TextMessage : MessageBase
    {
    }

    /// <summary>
    /// There is no Handled flag here, unlike Syncfusion's SendMessageEventArgs, where setting
    /// Handled keeps the sent message out of Messages.
    /// </summary>
    public class SendMessageEventArgs : EventArgs
    {
        public IMessage Message { get; set; }
    }
}

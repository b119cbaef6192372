/*
 * Keeps a running transcript of the commands sent and the replies received, appending both to one
 * paragraph in a rich text box. On load the control subscribes to the data context's
 * PropertyChanged as a CommandReplyLogger and unsubscribes on unload; a "Command" change goes to
 * OnCommand and a "Reply" change goes to OnReply. Both handlers run on the UI thread through the
 * Dispatcher and read the data context as CommandObserverReplyConsumer, doing nothing if it is
 * some other type. A reply that mentions a password masks the command that follows it.
 */
namespace ModemControls
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using Controllers;
    using NetInterfaces;

    /// <summary>
    /// Interaction logic for ModemAnswerControl.xaml
    /// </summary>
    public partial class ModemAnswerControl : UserControl
    {
        /// <summary>
        /// The one paragraph that every entry is appended to; the constructor adds it to the
        /// document once.
        /// </summary>
        private Paragraph _paragraph;
        private Color blueColor = (Color)ColorConverter.ConvertFromString("#FF999999");
        private SolidColorBrush _blueForeground;
        /// <summary>
        /// Set by OnReply and read and cleared by the next OnCommand, so only one command after a
        /// password prompt is masked.
        /// </summary>
        private bool _hideAnswer = false;

        public ModemAnswerControl()
        {
            this.InitializeComponent();
            _paragraph = new Paragraph();
            this.RichCommandOut.Document.Blocks.Add(_paragraph);
            _blueForeground = new SolidColorBrush(this.blueColor);
        }

        /// <summary>
        /// Property names other than "Command" and "Reply" are ignored.
        /// </summary>
        private void DataChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Command":
                    this.OnCommand();
                    break;
                case "Reply":
                    this.OnReply();
                    break;
            }
        }

        public void OnCommand()
        {
            // Invoke runs the update synchronously on the UI thread, because inlines can only be
            // changed there.
            this.Dispatcher.Invoke(
                () =>
                {
                    var model = this.DataContext as CommandObserverReplyConsumer;
                    if (model == null)
                    {
                        return;
                    }

                    if (string.IsNullOrEmpty(model.Command))
                    {
                        return;
                    }

                    _paragraph.Inlines.Add(new LineBreak());
                    // For example, after the reply "Enter password:" the next command is shown as
                    // "In : *****".
                    _paragraph.Inlines.Add(new Run("In : " + (_hideAnswer ? "*****" : model.Command)) { Foreground = this._blueForeground });
                    _paragraph.Inlines.Add(new LineBreak());
                    _hideAnswer = false;
                });
        }

        public void OnReply()
        {
            this.Dispatcher.Invoke(
                () =>
                {
                    var model = this.DataContext as CommandObserverReplyConsumer;
                    if (model == null)
                    {
                        return;
                    }

                    if (model.Reply == null)
                    {
                        return;
                    }

                    var str = model.Reply.Replace((char)0x15, '$').Replace((char)0x06, '#');
                    // The raw reply is lowercased before the check, so "Password" and "PASSW" both
                    // match.
                    this._hideAnswer = model.Reply.ToLower().Contains("passw");
                    _paragraph.Inlines.Add(new Italic(new Run(str)));
                    this.RichCommandOut.ScrollToEnd();
                });
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var logger = this.DataContext as CommandReplyLogger;
            if (logger == null)
            {
                return;
            }

            logger.PropertyChanged += this.DataChanged;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            var logger = this.DataContext as CommandReplyLogger;
            if (logger == null)
            {
                return;
            }

            logger.PropertyChanged -= this.DataChanged;
        }
    }
}

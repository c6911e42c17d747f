/*
 * A user control that forwards its button's click, with the original sender and event args, to
 * subscribers of SucceeceEvent; its Loaded handler does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SimWanClient.mileFen.Dalrelio.Controls
{
    public partial class UcPurSucceece : UserControl
    {
        public event EventHandler<EventArgs> SucceeceEvent;//声明事件

        public UcPurSucceece()
        {
            InitializeComponent();
            btnSucceed.Click += BtnSucceed_Click;
            Loaded += UcPurSucceece_Loaded;
        }

        void UcPurSucceece_Loaded(object sender, RoutedEventArgs e)
        {
        }

        void BtnSucceed_Click(object sender, RoutedEventArgs e)
        {
            // The null check skips raising the event when no handler is attached.
            if (SucceeceEvent != null)
                SucceeceEvent(sender, e);
        }

    }
}

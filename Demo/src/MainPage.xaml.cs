/*
 * Code-behind for the shell page that hosts a navigation frame. After each navigation it moves the
 * link buttons into active or inactive visual states, and a failed navigation opens an ErrorWindow
 * that names the URI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace Demo
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();
        }

        private void ContentFrame_Navigated(object sender, NavigationEventArgs e)
        {
            // Select the link to the current page
            foreach (UIElement child in this.LinksStackPanel.Children)
            {
                HyperlinkButton hb = child as HyperlinkButton;
                if (hb != null && hb.NavigateUri != null)
                {
                    // Matching compares the full URI strings exactly; children that are not
                    // buttons, and buttons without a NavigateUri, keep their state.
                    if (hb.NavigateUri.ToString().Equals(e.Uri.ToString()))
                    {
                        VisualStateManager.GoToState(hb, "ActiveLink", true);
                    }
                    else
                    {
                        VisualStateManager.GoToState(hb, "InactiveLink", true);
                    }
                }
            }
        }

        private void ContentFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Mark navigation as handled to use our own ErrorWindow below
            e.Handled = true;
            ErrorWindow errorWin = new ErrorWindow(e.Uri);
            errorWin.Show();
        }
    }
}

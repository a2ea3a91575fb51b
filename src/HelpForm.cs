/*
 * Shows a fixed list of topic names beside a WebView2 that loads help.html from the program's base
 * directory, scrolled to an anchor named after the chosen topic. The constructor selects the
 * requested topic and then loads it directly. Later clicks in the list load their topic through
 * SelectionChanged, and the WebView2 is disposed when the window closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Wpf;
using WpfApp3;

namespace ELRIVELConsoleWPF
{
    // help window: a topic list and the topic's section of help.html (beside the program)
    public class HelpForm : Window
    {
        private static readonly string[] topics =
        {
            "Controllable", "nmp44-atten", "rn-atten", "RU-NMP44", "DD-RN Series", "DD-BTN44", "btn44-media", "btn44-config"
        };
        private ListBox topicList = new ListBox();
        private WebView2 web = new WebView2();
        /// <summary>
        /// True while the code itself sets the selection, so that SelectionChanged does not load
        /// the page a second time.
        /// </summary>
        private bool selecting;

        public HelpForm(MainWindow m, string topic)
        {
            this.Name = "HelpMe";
            this.Title = "Help";
            this.Width = 900;
            this.Height = 600;

            foreach (string t in topics)
            {
                this.topicList.Items.Add(t);
            }
            this.topicList.Width = 170;
            this.topicList.SelectionChanged += ((object s, SelectionChangedEventArgs e) =>
            {
                if (!this.selecting && this.topicList.SelectedItem != null)
                {
                    this.HelpTopic(this.topicList.SelectedItem.ToString());
                }
            });

            DockPanel dp = new DockPanel();
            DockPanel.SetDock(this.topicList, Dock.Left);
            dp.Children.Add(this.topicList);
            dp.Children.Add(this.web);
            this.Content = dp;
            this.Closed += ((object s, EventArgs e) =>
            {
                this.web.Dispose();
            });

            this.ProcessHelpMenu(topic);
            this.HelpTopic(topic);
        }

        public void ProcessHelpMenu(string topic)
        {
            this.selecting = true;
            this.topicList.SelectedItem = topic;
            this.selecting = false;
        }

        public void HelpTopic(string topic)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "help.html");
            // Spaces become hyphens in the fragment, so "Some Topic" yields
            // "help.html#Some-Topic". A topic missing from the list is still loaded, though no
            // list item gets selected.
            this.web.Source = new Uri(new Uri(file).AbsoluteUri + "#" + topic.Replace(' ', '-'));
        }
    }
}

/*
 * Builds one horizontal row from a 150-wide caption label and a value label whose content can be
 * any object, even a control. Callers update the value through rData. The name argument becomes
 * the control's Name, so it must be a valid element name.
 */
using System.Windows.Controls;

namespace WpfApp3
{
    public class infoLabel : UserControl
    {
        public Label rLabel;
        public Label rData;
        public object dat;
        public propertydefs _prop_def;
        public string dispFmt;

        public infoLabel(string name, string label, object data, string tag)
        {
            this.Name = name;
            this.Tag = tag;
            this.rLabel = new Label();
            this.rLabel.Content = label;
            this.rLabel.Width = 150;
            this.rLabel.Tag = "";
            this.rData = new Label();
            this.rData.Content = data;
            this.rData.Tag = "";
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            sp.Children.Add(this.rLabel);
            sp.Children.Add(this.rData);
            this.Content = sp;
        }
    }
}

/*
 * Builds its own template in code: a DockPanel whose first child, docked to the top and clipped,
 * presents Header, and whose last child fills the remaining space with the content. The header's
 * Height is bound to HeaderHeight, so the band's height follows that property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>Shows Header in a band of HeaderHeight above its content (0 hides the band).</summary>
    public class HeaderedControl : HeaderedContentControl
    {
        public static readonly DependencyProperty HeaderHeightProperty = DependencyProperty.Register(
            "HeaderHeight", typeof(double), typeof(HeaderedControl), new PropertyMetadata(double.NaN));

        public HeaderedControl()
        {
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(DockPanel.DockProperty, Dock.Top);
            // Clipping keeps a header taller than HeaderHeight from drawing over the content below
            // it.
            header.SetValue(UIElement.ClipToBoundsProperty, true);
            header.SetBinding(ContentPresenter.ContentProperty, new Binding("Header") { RelativeSource = RelativeSource.TemplatedParent });
            header.SetBinding(HeightProperty, new Binding("HeaderHeight") { RelativeSource = RelativeSource.TemplatedParent });
            // In a template with a target type, a ContentPresenter shows the templated control's
            // Content by default; as the DockPanel's last child it takes all space left under the
            // header.
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(header);
            panel.AppendChild(content);
            Template = new ControlTemplate(typeof(HeaderedControl)) { VisualTree = panel };
        }

        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }
    }
}

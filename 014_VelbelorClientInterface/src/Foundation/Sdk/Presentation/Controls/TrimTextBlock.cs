// Written for the XAML in 014 (no file held it): a text line cut with an ellipsis when it does not fit.
using System.Windows;
using System.Windows.Controls;

namespace Foundation.Sdk.Presentation.Controls
{
    public class TrimTextBlock : TextBlock
    {
        public TrimTextBlock()
        {
            TextTrimming = TextTrimming.CharacterEllipsis;
        }
    }
}

/*
 * Defines an Avalonia user control whose constructor only loads its markup layout.
 */
using Avalonia.Controls;

namespace TalroRio.Horizon.Client.Views.Featured;

public partial class FeaturedView : UserControl
{
    public FeaturedView()
    {
        // Builds the controls declared in the paired markup before anything uses them.
        InitializeComponent();
    }
}

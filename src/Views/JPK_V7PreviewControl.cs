/*
 * Shows one or two preview texts in a WPF grid, collapsing the second row when no second text is
 * given and otherwise sharing the space evenly between both rows.
 */
using System.Windows.Controls;

namespace Sage.PL.JPK_V7.Viewer.Views
{
  /// <summary>
  /// Continued in JPK_V7PreviewControl.xaml.
  /// </summary>
  public partial class JPK_V7PreviewControl : UserControl
  {
    public JPK_V7PreviewControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Set preview text.
    /// </summary>
    public void SetText(string str, string strOptional = null)
    {
      this.previewTxt1.Text = str;
      this.previewTxt2.Text = strOptional;
      // A null or empty second text collapses row 2 to zero pixels, so row 1 takes all the
      // star-sized space.
      if (string.IsNullOrEmpty(strOptional))
      {
        this.previewRoot.RowDefinitions[1].Height = new System.Windows.GridLength(previewRoot.ActualHeight, System.Windows.GridUnitType.Star);
        this.previewRoot.RowDefinitions[2].Height = new System.Windows.GridLength(0.0, System.Windows.GridUnitType.Pixel);
      }
      else
      {
        // Equal star weights split evenly: with ActualHeight 400, both rows get 200* and each
        // takes half.
        this.previewRoot.RowDefinitions[1].Height = new System.Windows.GridLength(previewRoot.ActualHeight / 2.0, System.Windows.GridUnitType.Star);
        this.previewRoot.RowDefinitions[2].Height = new System.Windows.GridLength(previewRoot.ActualHeight / 2.0, System.Windows.GridUnitType.Star);
      }
    }
  }
}

/*
 * Code-behind for the filter page whose constructor only loads its markup.
 */
namespace App
{
    public sealed partial class FilterPage
    {
        public FilterPage()
        {
            InitializeComponent();
        }
    }
}

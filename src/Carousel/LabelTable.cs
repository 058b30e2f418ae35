namespace Carousel
{
    public static class LabelTable
    {
        /// <summary>
        /// Returns the on-screen label for one of the eight display modes, which are indexed 0
        /// through 7.
        /// </summary>
        public static string GetLabel(int index)
        {
            string label;
            switch(index)
            {
                case 0:
                    label = App.Text.StringTable.Text639();
                    break;
                case 1:
                    label = App.Text.StringTable.LookupString1104();
                    break;
                case 2:
                    label = App.Text.StringTable.LookupString1105();
                    break;
                case 3:
                    label = App.Text.StringTable.LookupString1106();
                    break;
                case 4:
                    label = App.Text.StringTable.LookupString1107();
                    break;
                case 5:
                    label = App.Text.StringTable.LookupString1108();
                    break;
                case 6:
                    label = App.Text.StringTable.LookupString1109();
                    break;
                case 7:
                    label = App.Text.StringTable.LookupString1110();
                    break;
                // Negative or larger indices reuse the label for index 0 instead of throwing, so a
                // bad index still shows text on screen.
                default:
                    label = App.Text.StringTable.Text639();
                    break;
            }
            return label;
        }
    }
}

/*
 * Turns a numeric index into display text fetched from App.Text.StringTable, with one fixed entry
 * for each index from 0 to 7.
 */
namespace Carousel
{
    public static class LabelTable
    {
        public static string GetLabel(int index)
        {
            switch(index)
            {
                // Index 0 reads Text639, while indices 1 through 7 read the consecutive lookups
                // 1104 to 1110.
                case 0:
                    return App.Text.StringTable.Text639();
                case 1:
                    return App.Text.StringTable.LookupString1104();
                case 2:
                    return App.Text.StringTable.LookupString1105();
                case 3:
                    return App.Text.StringTable.LookupString1106();
                case 4:
                    return App.Text.StringTable.LookupString1107();
                case 5:
                    return App.Text.StringTable.LookupString1108();
                case 6:
                    return App.Text.StringTable.LookupString1109();
                case 7:
                    return App.Text.StringTable.LookupString1110();
                // Negative indices and those above 7, such as -1 or 8, get the same text as index
                // 0.
                default:
                    return App.Text.StringTable.Text639();
            }
        }
    }
}

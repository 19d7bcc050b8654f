/*
 * Plain holder for one journal line: date, time and text, all as strings.
 */
namespace FenreNia.Connect_Configurator
{
    public class JournalEntryItem
    {
        public string Date { get; set;}
        public string Time { get; set; }
        public string JournalEntry { get; set; }
    }
}

/*
 * Holds a drug's name, generic, form, dosage and labler as settable text.
 */
namespace Drugs2017
{
    public class Drug2
    {
        public string Name { get; set; }
        public string Generic { get; set; }
        public string Form { get; set; }
        public string Dosage { get; set; }
        public string Labler { get; set; }
    }
}

/*
 * Holds one drug as settable text: name, generic, form, dosage, labler, link and pharm class.
 */
namespace Drugs2017
{
    public class Drug
    {
        public string Name { get; set; }
        public string Generic { get; set; }
        public string Form { get; set; }
        public string Dosage { get; set; }
        public string Labler { get; set; }
        public string URL { get; set; }
        public string PharmClass { get; set; }
    }
}

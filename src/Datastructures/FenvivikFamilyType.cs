/*
 * One family type by family and type name, plus its mark and the COBie type values, all plain
 * strings with no defaults.
 */
namespace PrineZa.RevitUtilities.Datastructures
{
    public class FenvivikFamilyType
    {
        public string FamilyName { get; set; }
        public string TypeName { get; set; }
        public string Mark { get; set; }

        // COBie Type Parameters
        public string AssemblyCode { get; set; }
        public string OmniClassNumber { get; set; }
        public string Model { get; set; }
        public string Manufacturer { get; set; }
    }
}

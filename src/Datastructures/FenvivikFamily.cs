/*
 * Groups a family name with its types; the type list starts empty so types can be appended
 * directly.
 */
using System.Collections.Generic;

namespace PrineZa.RevitUtilities.Datastructures
{
    public class FenvivikFamily
    {
        public string Name { get; set; }
        public List<FenvivikFamilyType> FamilyTypes { get; set; }

        public FenvivikFamily()
        {
            FamilyTypes = new List<FenvivikFamilyType>();

        }
    }
}

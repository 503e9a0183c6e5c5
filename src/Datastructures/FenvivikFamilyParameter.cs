/*
 * Pairs a family and type name with one Revit FamilyParameter, keeping both the parameter object
 * and its value as text.
 */
using Autodesk.Revit.DB;

namespace PrineZa.RevitUtilities.Datastructures
{
    public class FenvivikFamilyParameter
    {
        public string FamilyName { get; set; }
        public string TypeName { get; set; }
        public string ParameterName { get; set; }
        public FamilyParameter Parameter { get; set; }
        public string ParameterValue { get; set; }
    }
}

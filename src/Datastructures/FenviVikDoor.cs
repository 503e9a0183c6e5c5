/*
 * One door's family, instance, mark, the room numbers on each side, level and phase names, all
 * held as strings. The phase list starts empty, so callers can add to it without a null check.
 */
using System.Collections.Generic;

namespace PrineZa.RevitUtilities.Datastructures
{
    public class FENVIVIKDoor
    {
      

        public string Family { get; set; }
        public string FamilyInstance {get;set;}
        public List<string> Phases { get; set; }
        public string Mark { get; set; }
        public string FromRoomNumber { get; set; }
        public string ToRoomNumber { get; set; }
        public string PhaseCreated { get; set; }
        public string PhaseDemolished { get; set; }
        public string Level { get; set; }
        public FENVIVIKDoor()
        {
            Phases = new List<string>();
        }
    }
     


}

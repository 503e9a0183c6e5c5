/*
 * A flat record of one placed family instance: its family and type names, category, room, space,
 * level, phase and mark, the COBie type values, from and to rooms, per-room phase entries and a
 * numeric element id. The constructor sets a few strings to empty and the room phase list to a new
 * list. All other strings stay null until a caller sets them.
 */
using System;
using System.Collections.Generic;
using PrineZa.RevitUtilities.Viewmodels;

namespace PrineZa.RevitUtilities.Datastructures
{
    public class FenviVikFamilyInstance
    {

        /// <summary>
        /// Private auto-property that only stores the value behind FamilyName; the public property
        /// adds no logic of its own.
        /// </summary>
        private string _familyName{ get; set; }

        public string FamilyName
        {
            get { return _familyName; }
            set { _familyName = value; }
        }

        public string FamilyType { get; set; }

        public string Id { get; set; }

        public string Category { get; set; }

        public string RoomName { get; set; }

        public string RoomNumber { get; set; }

        public string Phase { get; set; }

        public string RSType { get; set; }

        public string Mark { get; set; }

        public string Level { get; set; }

        public string Space { get; set; }

        // COBie Type Parameters
        public string AssemblyCode { get; set; }
        public string Model { get; set; }
        public string Manufacturer { get; set; }
        public string OmniClassNumber { get; set; }

        public string FromRoom { get; set; }
        public string ToRoom { get; set; }
        public List<FenvivikRoomPhase> RoomPhases { get; set; }
        public long ElementId { get; set; }

        /// <summary>
        /// Level, RoomName and AssemblyCode start empty rather than null, so code reading them can
        /// compare or concatenate without a check.
        /// </summary>
        public FenviVikFamilyInstance()
        {
            Level = string.Empty;
            RoomName = string.Empty;
            AssemblyCode = string.Empty;

            RoomPhases = new List<FenvivikRoomPhase>();
        }
    }
}

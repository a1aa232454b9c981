/*
 * Maps a VisitType to a localized title and a fixed Id string for a visit-type item; both are set
 * once in the constructor.
 */
using System;
using QuabeDex.Common.Enums;
using QuabeDex.Resx;

namespace QuabeDex.Modules.Appointments
{
    public class VisitTypeItemViewModel
    {
        public VisitTypeItemViewModel(VisitType visitType)
        {
            Type = visitType;

            // Only Adult and Children are handled; any other value leaves Title and Id null.
            switch (visitType)
            {
                case VisitType.Adult:
                    Title = AppResources.ADULT;
                    Id = "A101";
                    break;
                case VisitType.Children:
                    Title = AppResources.CHILDREN;
                    Id = "G502";
                    break;
            }
        }

        public VisitType Type { get; }

        public string Id { get; }

        public string Title { get; }
    }
}

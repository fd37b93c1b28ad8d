using System;
using BelneLia.Visualisation.CommonShell;
using Belnelia.ExchangerDesign.Infrastructure;



namespace BelneLia.ExchangerDesign.UserInterface
{
    /// <summary>
    /// ExchangerDesignGuiElmKey object subject
    /// </summary>
    public class EDRFormScreenSubject : ScreenSubject
    {
        /// <summary>
        /// Gets or sets the header.
        /// </summary>
        public string Header { get; set; }

        public string ObjectKey { get; set; }

        public string ObjectName { get; set; }

        // Needed information to identify the EDR model downloaded: Exchanger Type (HeatAirF or wizard.ex etc)
        public string ObjectType { get; set; }
        
        public string FormKey { get; set; }

        public bool ConsoleMode { get; set; }

        public string Program_mode { get; set; }

        /// <summary>
        /// Determines whether this screen subject satisfies the specified requirements
        /// for the specified screen subject.
        /// </summary>
        /// <param name="screenSubject">The screen subject.</param>
        /// <returns>
        /// True if this screen subject satisfies the specified requirements;
        /// otherwise, false.
        /// </returns>
        public override bool SatisfiesScreenRequirements(ScreenSubject screenSubject)
        {
            // Screens of this type match only on ObjectKey and FormKey together, so one object can
            // have several forms open and one form key can be reused across objects.
            if (screenSubject is EDRFormScreenSubject other)
            {
				return other.ObjectKey == ObjectKey && other.FormKey == FormKey;
            }
            // Any other subject type falls back to the base rule, so this match never claims a
            // screen built for a different subject type.
            return base.SatisfiesScreenRequirements(screenSubject);
        }
    }
}

using System;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls
{
    /// <summary>Placeholder declaration; its behaviour is the work of an open issue.</summary>
    internal class SORObservation : _Common.Survey.MainForm.MobileControls._MobileControl
    {
        protected _Application App;
        internal string ObservationComment;

        internal SORObservation(_Application app) : base(app)
        {
            App = app;
        }

        internal void PageLoad(string reading_id) { throw new NotImplementedException(); }
        internal void CheckFCUpdatePrompt(bool from_fcb) { throw new NotImplementedException(); }
        internal void UpdateFeatureDefaultValues(string update_type) { throw new NotImplementedException(); }
    }
}

namespace _Common.Survey.PELTELIN.MainForm.MobileControls
{
    /// <summary>Placeholder declaration; its behaviour is the work of an open issue.</summary>
    internal class Search : _Common.Survey.MainForm.MobileControls._MobileControl
    {
        protected _Application App;

        internal Search(_Application app) : base(app)
        {
            App = app;
        }
    }
}

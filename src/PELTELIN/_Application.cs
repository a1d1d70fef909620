/*
 * Derives from the shared survey application class and adds a main form field.
 */
using _Common.Controls;
using _Common.Survey.PELTELIN.MainForm;
using _Common.Survey.ApplicationData;

namespace _Common.Survey.PELTELIN
{
    class _Application : _Common.Survey._Application
    {
        internal _MainForm MainForm;
    }
}

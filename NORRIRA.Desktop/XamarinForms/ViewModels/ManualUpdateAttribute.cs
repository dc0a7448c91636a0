using System;

namespace NORRIRA.Desktop.XamarinForms.ViewModels
{
    /// <summary>
    /// Marks a property that UpdateProperties(false) leaves out; only UpdateProperties(true)
    /// announces it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ManualUpdateAttribute : Attribute
    {
    }
}

using System;

namespace EvveVex.SmartDeployment.Common.Attributes
{
    /// <summary>
    /// The label under which a result property is shown, and its place among the others.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LabelAttribute : Attribute
    {
        public LabelAttribute(string text)
        {
            Text = text;
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Gets or sets the place of the property among the others.
        /// </summary>
        public int Order { get; set; }
    }
}

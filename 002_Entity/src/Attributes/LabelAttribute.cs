using System;

namespace EvveVex.SmartDeployment.Common.Attributes
{
    /// <summary>
    /// Gives a result property the label under which it is shown, and its place among the others.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class LabelAttribute : Attribute
    {
        /// <summary>
        /// Labels a property.
        /// </summary>
        /// <param name="text">The label.</param>
        public LabelAttribute(string text)
        {
            Text = text;
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Gets or sets the place of the property among the labelled ones.
        /// </summary>
        public int Order { get; set; }
    }
}

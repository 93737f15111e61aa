namespace EvveVex.SmartDeployment.Common.Attributes
{
    /// <summary>
    /// Category names of result properties (for <see cref="System.ComponentModel.CategoryAttribute"/>).
    /// </summary>
    public static class CategoryProperties
    {
        /// <summary>
        /// No category.
        /// </summary>
        public const string None = "";
    }
}

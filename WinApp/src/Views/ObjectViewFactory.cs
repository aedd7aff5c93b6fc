namespace WinApp.Views
{
    /// <summary>
    /// Makes the views of one object category: category is the database category (e.g.
    /// "Curves"), categoryName its name in messages (e.g. "curve").
    /// </summary>
    public abstract class ObjectViewFactory
    {
        protected string category;
        protected string categoryName;

        /// <summary>
        /// Asks the user for an object of the tag's types and opens its view; false when the user
        /// cancels.
        /// </summary>
        public abstract bool GetView(string tag, out ObjectView view);

        protected abstract string[] AcceptableTypes(string tag);

        /// <summary>
        /// Lets the user pick an existing object of the tag's types, or name a new one.
        /// </summary>
        public bool GetObjectID(string tag, out string id)
        {
            return ObjectLoader.Select(category, out id, AcceptableTypes(tag), true);
        }
    }
}

namespace AlveVia
{
    using CCWUVIntDecl;

    // Defines the contract between the CC/W and plugin implementation.
    public interface IViewerContext
    {
        #region Access Methods

        /// <summary>
        /// Listener the context reports to; it can be replaced at any time through the setter.
        /// </summary>
        IContextListener ContextListener { get; set; }

        string AccessionNumber { get; set; }

        #endregion Access Methods
    }
}

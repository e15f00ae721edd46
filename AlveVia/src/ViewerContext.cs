namespace AlveVia
{
    using System;
    using CCWUVIntDecl;
    /// <summary>
    /// Holds the accession number of the current exam and raises the export events, stamping each
    /// one with that number.
    /// </summary>
    internal class ViewerContext : IViewerContext
    {
        #region Private
        private IContextListener m_listener;
        #endregion
        #region Constructors and Destructor
        public ViewerContext()
        {
        }

        ~ViewerContext()
        {
        }
        #endregion

        #region Event Handling members



        //concurrency safe event handlers

        /// <summary>
        /// ExportImageToCVIS is raised when an image is to be exported to the CVIS
        /// </summary>
        public event EventHandler<SimpleEventArgs> ExportImageToCVIS;

        /// <summary>
        /// ExportMeasurementToCVIS is raised when a measurement file is to be exported to the CVIS
        /// </summary>
        public event EventHandler<SimpleEventArgs> ExportMeasurementToCVIS;
        #endregion

        #region Implementation of IViewerContext

        /// <summary>
        /// Starts empty so exports raised before any exam is set carry an empty accession number
        /// instead of null.
        /// </summary>
        private string m_strAccNum = string.Empty;

        /// <summary>
        /// ExportMeasurement Notification Implementation.
        /// </summary>
        public void ExportMeasurement(string strMeasurementfilepath)
        {
            // Without a subscriber the export is dropped without error; the null check stops a
            // NullReferenceException when no handler is attached.
            if (null != ExportMeasurementToCVIS)
            {
                //first param is context topic name, second one is accession#, third one is the data: along with xml path.
                ExportMeasurementToCVIS(this, new SimpleEventArgs("ExportMeasurementToCVIS",
                                        this.AccessionNumber, strMeasurementfilepath));
            }
        }

        /// <summary>
        /// ExportImage Notification Implementation.
        /// </summary>
        public void ExportImage(exportImageInfo strImageData)
        {
            // Same rule as for measurements: the image info is passed on only when a handler is
            // attached, otherwise nothing happens.
            if (null != ExportImageToCVIS)
            {
                //first param is context topic name, second one is accession#, third one is the data: along with xml path.
                ExportImageToCVIS(this, new SimpleEventArgs("ExportImageToCVIS",
                                  this.AccessionNumber, strImageData));
            }
        }

        /// <summary>
        /// ContextListener Property accessor implementation.
        /// </summary>
        public IContextListener ContextListener
        {
            get { return m_listener; }
            set { m_listener = value; }
        }

        /// <summary>
        /// The value is read at the moment an export is raised, so it should be set before
        /// ExportImage or ExportMeasurement is called for a new exam.
        /// </summary>
        public string AccessionNumber
        {
            get { return m_strAccNum; }
            set { m_strAccNum = value; }
        }

        #endregion
    }
}

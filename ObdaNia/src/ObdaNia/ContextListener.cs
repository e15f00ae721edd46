/*
 * Passes incoming image and measurement export requests on to its own subscribers, but only when
 * the request's message equals the exam identifier in strExamId.
 */
using System;
using CCWUVIntDecl;

namespace ObdaNia
{
    public class ContextListener : IContextListener
    {
        public event EventHandler<SimpleEventArgs> ExportImageToCVIS;
        public event EventHandler<SimpleEventArgs> ExportMeasurementToCVIS;
        public string strExamId = String.Empty;

        public void OnExportImageToCVIS(object sender, SimpleEventArgs e)
        {
            // While strExamId is still empty, only requests with an empty message pass through.
            if ((null != ExportImageToCVIS) && (strExamId == e.Message))
            {
                ExportImageToCVIS(sender, e);
            }
        }

        public void OnExportMeasurementToCVIS(object sender, SimpleEventArgs e)
        {
            if ((null != ExportMeasurementToCVIS) && (strExamId == e.Message))
            {
                ExportMeasurementToCVIS(sender, e);
            }
        }
    }
}

/*
 * Callback interface handed to IClientAPI.OpenStudyContext to receive image and measurement export
 * notifications.
 */
namespace CCWUVIntDecl
{
    public interface IContextListener
    {
        void OnExportImageToCVIS( object sender, SimpleEventArgs e );
        void OnExportMeasurementToCVIS( object sender, SimpleEventArgs e );
    }
}

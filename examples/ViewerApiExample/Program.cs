// Example of a caller of the viewer API: creates it through ivapi.Factory, logs in, lists the
// priors of a study, marks the first prior as reviewed, and sets and reads a parameter.
//   usage: ViewerApiExample.exe <server host:port> <user> <password> <institution> <accession number>
using System;
using ivapi;

class Program
{
    static void Main(string[] args)
    {
        ISelvatiaViewerAPI api = new Factory().CreateSelvatiaViewerAPI(args[0], null);
        try
        {
            ISessionID session = api.Login(args[1], args[2], args[3]);
            Console.WriteLine("Logged in, session " + session.ID);

            IStudyList priors = api.GetPriorList(session, new StudyID { ID = args[4], Type = EStudyType.AccessionNumber });
            Console.WriteLine(priors.Count + " prior(s) of " + args[4]);
            for (int i = 0; i < priors.Count; i++)
            {
                Console.WriteLine("  " + priors[i]["accession"].val + "  " + priors[i]["description"].val);
            }

            if (priors.Count > 0)
            {
                string accession = (string)priors[0]["accession"].val;
                api.MarkStudy(session, new StudyID { ID = accession, Type = EStudyType.AccessionNumber }, EMarkStudyID.ID_MARK_STUDY_AS_REVIEWED);
                Console.WriteLine("Marked " + accession + " as reviewed");
            }

            api.SetParameter("LANGUAGE_ID", languageInfo.getLangIDByName("German").ToString());
            Console.WriteLine("LANGUAGE_ID = " + api.GetParameter("LANGUAGE_ID"));
            api.Logout(session);
        }
        catch (IIVAPIException ex)
        {
            Console.WriteLine(ex.Type + ": " + ex.Message);
        }
        finally
        {
            api.Dispose();
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using ivapi;

namespace ivapiimpl
{
    /// <summary>
    /// The studies of a parsed study list, in the order of the list.
    /// </summary>
    internal class StudyList : ArrayList, IStudyList
    {
        IStudyInfo IStudyList.this[int index]
        {
            get { return (IStudyInfo)this[index]; }
        }

        public IStudyInfo AddStudy()
        {
            StudyInfo info = new StudyInfo();
            Add(info);
            return info;
        }

        public void RemoveStudy(IStudyInfo si)
        {
            Remove(si);
        }
    }

    /// <summary>
    /// The parameters of one study, each a name and a value; a missing name gives null.
    /// </summary>
    internal class StudyInfo : IStudyInfo
    {
        private List<Param> m_Params = new List<Param>();

        public Param this[int index]
        {
            get { return m_Params[index]; }
        }

        public Param this[string key]
        {
            get { return m_Params.Find(p => p.name == key); }
        }

        public void Add(Param p)
        {
            m_Params.Add(p);
        }

        public void AddParam(Param p)
        {
            Add(p);
        }

        public void RemoveParam(Param p)
        {
            m_Params.Remove(p);
        }
    }
}

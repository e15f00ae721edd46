/*
 * Event argument types for the client API. StudyPatientEventArgs carries the patient and study
 * fields as strings. SimpleEventArgs carries an action name, a message and an optional data
 * object. Both types are fixed after construction: only their constructors assign values, and
 * their properties are read-only from outside.
 */
using System;

namespace CCWUVIntDecl
{
    /// <summary>
    /// Contains information related to patient and study.
    /// This is a class instantiated with non-optional read-only properties. The default property 
    /// value is an empty string. That is, every null value for all string variables regarding
    /// non-optional properties will be replaced with an empty string positively. 
    /// 
    /// In case of construction of a 'PatientNStudyArgInfo' variable with a series (or, all) of null string 
    /// in parameters, it will result in the construction of the variable that is filled with empty string
    /// instead of null string, which would incur problems in the course of manipulating bound data.
    /// </summary>
    public class StudyPatientEventArgs : EventArgs
    {
        /// <summary>
        /// Each argument is stored exactly as given, with no trimming, parsing or null replacement,
        /// so a null argument stays null in its property.
        /// </summary>
        public StudyPatientEventArgs(string sLastName,
                                    string sFirstName,
                                    string sPatientID, 
                                    string sBirthDate,
                                    string sStudyDate,
                                    string sStudyTime,
                                    string sStudyID,
                                    string sStudyInstanceUID,
                                    string sAccessionNumber, 
                                    string sModalityList)
        {
            this.LastName = sLastName;
            this.FirstName = sFirstName;
            // The sPatientID parameter is exposed as PatientMRN.
            this.PatientMRN = sPatientID;
            // Dates and times are kept as plain strings; no format is checked or converted here.
            this.BirthDate = sBirthDate;
            this.StudyDate = sStudyDate;
            this.StudyTime = sStudyTime;
            this.StudyID = sStudyID;
            this.StudyInstanceUID = sStudyInstanceUID;
            this.AccessionNumber = sAccessionNumber;
            this.ModalityList = sModalityList;
        }

        /// <summary>
        /// The private setters mean only the constructor assigns these values.
        /// </summary>
        public string LastName { get; private set; }
        public string FirstName { get; private set; }
        public string PatientMRN { get; private set; }
        public string BirthDate { get; private set; }

        public string StudyDate { get; private set; }
        public string StudyTime { get; private set; }
        public string StudyID { get; private set; }

        public string StudyInstanceUID { get; private set; }
        public string AccessionNumber { get; private set; }

        /// <summary>
        /// The modality list is a single string and is not split here.
        /// </summary>
        public string ModalityList { get; private set; }
    }

    /// <summary>
    /// Contained the function name that is being executed by the client API 
    /// API
    /// </summary>
    public class SimpleEventArgs : EventArgs
    {
        /// <summary>
        /// The readonly fields are assigned only in the constructors.
        /// </summary>
        readonly string _actionName;
        readonly string _message;
        readonly object _data;

        /// <summary>
        /// The function name that is executed by the client API
        /// </summary>
        public string ActionName
        {
            get { return _actionName; }
        }

        /// <summary>
        /// Message received from the server. If some pre-determined message is arrived or customized message is
        /// received, they are reported here.
        /// </summary>
        public string Message
        {
            get { return _message; }
        }

        /// <summary>
        /// Reserved. Used to pass a particular data to the client application. This might be used in the future releases.
        /// </summary>
        public object Data
        {
            get { return _data; }
        }

        /// <summary>
        /// This constructor is suitable for a case that only provides message information given to the client application.
        /// </summary>
        /// <param name="actionName">Indicates the event associated to function name is triggered if this value is non-zero length string. 
        ///                          It does not effect on client applicaiton, and only has meaning from the viewer internal perspective.</param>
        /// <param name="message">Message received from MIV server</param>
        public SimpleEventArgs(string actionName, string message)
        {
            // The action name and message are stored unchecked, and null is accepted.
            this._actionName = actionName;
            this._message = message;
            // With this constructor Data is always null, so handlers must check it before use.
            this._data = null;
        }

        /// <summary>
        /// This constructor is suitable for a case that only provides data given to the client application.
        /// </summary>
        /// <param name="actionName">Indicates the event associated to function name is triggered if this value is non-zero length string. 
        ///                          It does not effect on client applicaiton, and only has meaning from the viewer internal perspective.</param>
        /// <param name="message">Message received from MIV server</param>
        /// <param name="data">Corresponding data from MIV server</param>
        public SimpleEventArgs(string actionName, string message, object data)
        {
            this._actionName = actionName;
            this._message = message;
            // The data object is stored as a reference; nothing here copies it or checks its type.
            this._data = data;
        }
    }
}

using System.Xml.Linq;

namespace Morph.Scheduler
{
    public partial class Job
    {
        /// <summary>
        /// Reads a job file (the form XmlSerialize writes) into this job, for a job class of its own (the
        /// server task) that is built empty and then loaded.
        /// </summary>
        protected void LoadJobXml(XDocument xdoc)
        {
            var read = XmlDeSerialize(spaceName, null, xdoc);
            jobId = read.jobId;
            scheduleRule = read.scheduleRule;
            _scheduledTime = read._scheduledTime;
            _projectPath = read._projectPath;
            _parameters = read._parameters;
            _note = read._note;
            _isDisabled = read._isDisabled;
            _isGetTriggerEnabled = read._isGetTriggerEnabled;
            _promptParameters = read._promptParameters;
            reportRequested = read.reportRequested;
            _closeOnSuccess = read._closeOnSuccess;
            _showResultTable = read._showResultTable;
            _resultTableName = read._resultTableName;
        }
    }
}

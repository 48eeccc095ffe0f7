using System;

namespace PCJobs
{
    /// <summary>
    /// actype is passed with a progress row so that handlers can choose how to apply it to the
    /// grid.
    /// </summary>
    public delegate void AddGridDataEvnt(int actype, PCJobs.Model.TaskScheduleModel model);
    /// <summary>
    /// Contract for a background job. JobProc returns the result string, and completion is reported
    /// through JobDone.
    /// </summary>
    public interface IJob
    {
        /// <summary>
        /// Raised when a job has done.
        /// </summary>
        event JobDoneHandler JobDone;

        /// <summary>
        /// get a value whether the job is only runable once.
        /// </summary>
        bool RunOnce { get; }

        /// <summary>
        /// One job has one and only one name.
        /// </summary>
        string JobName { get; }


        /// <summary>
        /// get JobProc's string result.
        /// </summary>
        /// <returns></returns>
        string JobProc();
    }

    /// <summary>
    /// defined a delegate to indicate whether job has done.
    /// </summary>
    /// <param name="JobName"></param>
    /// <param name="bSuccess"></param>
    /// <param name="Message"></param>
    public delegate void JobDoneHandler(string JobName, bool bSuccess, string Message);

    /// <summary>
    /// defined a delegate to kown when an error message is needed to be shown
    /// </summary>
    /// <param name="msg"></param>
    /// <param name="title"></param>
    public delegate void ShowMessage(string msg, string title);

    /// <summary>
    /// defined a delegate to open ScheduleForm
    /// </summary>
    public delegate void OpenScheForm();


    /// <summary>
    /// The type of data the worker will post.
    /// </summary>
    public enum PostDataType
    {
        /// <summary>
        /// The data will be posted is a string.
        /// </summary>
        String,

        /// <summary>
        /// The data will be posted is a byte array.
        /// </summary>
        Byte,

        /// <summary>
        /// The data will be posted is a file path.
        /// </summary>
        FilePath
    }

    /// <summary>
    /// Same first two members as PostDataType but without FilePath, so the integer values 0 and 1
    /// line up between them.
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// The data will be posted is a string.
        /// </summary>
        String,

        /// <summary>
        /// The data will be posted is a byte array.
        /// </summary>
        Byte
    }
}

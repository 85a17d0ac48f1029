/*
 * Keeps a persistent queue of jobs in an SQLite file inside the given folder and tracks each job's
 * state through the Processed, Deleted, Paused, Error and CollectionGuid fields. The constructor
 * opens the file and creates the table. Every later call reads or writes rows through that one
 * connection. Callers change a flag and the job is written back by its Id, which then decides
 * which queries return it. Jobs that share a CollectionGuid form a group, which is read in order,
 * marked deleted, or has its files removed from the user's queue folder.
 */
using Newtonsoft.Json.Linq;
using PdfSharp.Pdf;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;

namespace sysarex
{
    public class SysaRexQueue
    {
        private SQLiteConnection m_connection;
        public SysaRexQueue(string QueueFolderPath)
        {
            // SQLite takes the path as it is, with no backslash mapping on Mono.
            string dbPath = System.IO.Path.Combine(QueueFolderPath, "omtrayqueue.bin");
            // Storing DateTime as ticks keeps SendTime comparable as a number.
            m_connection = new SQLiteConnection(dbPath, storeDateTimeAsTicks: true);
            InitializeDatabase();
        }
        private void InitializeDatabase()
        {
            // Creates the table if it is missing, so the first call on a new folder works.
            m_connection.CreateTable<SysaRexJobModel>();
        }

        public bool ExistJob(string JobFileName)
        {
            // Lowering both sides makes the match ignore case, so "A.JOB" and "a.job" count as the
            // same job.
            var query = m_connection.Table<SysaRexJobModel>().Where(y => y.JobFileName.ToLower() == JobFileName.ToLower());

            return(query.Count() > 0);
        }

        /// <summary>
        /// Returns true when the name is already queued, so a repeated add counts as success. Any
        /// failure, including the unique constraint on JobFileName, returns false.
        /// </summary>
        public bool AddJobToQueue(SysaRexJobModel Job)
        {
            try
            {
                if (ExistJob(Job.JobFileName))
                    return true;

                // Insert fills in the auto-increment Id on the object, which the update calls
                // later rely on.
                int count = m_connection.Insert(Job);
                return count > 0;
            } catch
            {
                return false;
            }
        }

        public void UpdateJob(SysaRexJobModel job)
        {
            // Writes every column of the row whose Id matches, so the job must have been read from
            // or inserted into this table.
            m_connection.Update(job);
        }

        public bool RemoveJob(String JobFileName)
        {
            
            // Deletes every row that matches the name and reports whether at least one went.
            var deleteitems = m_connection.Table<SysaRexJobModel>().Where(y => String.Compare(y.JobFileName, JobFileName, true)==0);
            int count=deleteitems.Delete();
            return (count > 0);
        }
        public bool RemoveJob(SysaRexJobModel Job)
        {
            int count = m_connection.Delete(Job);
            return (count > 0);
        }

        public void MarkJobAsDeleted(SysaRexJobModel job)
        {
            
            job.Deleted=true;
            // Clearing CollectedAndMerged as well means a restored job has to be merged again.
            job.CollectedAndMerged=false;
            m_connection.Update(job);
        }
        public void RestoreJob(SysaRexJobModel job)
        {

            job.Deleted = false;
            m_connection.Update(job);
        }

        public void MarkJobAsPaused(SysaRexJobModel job)
        {

            job.Paused = true;
            m_connection.Update(job);
        }
        public void MarkJobAsContinued(SysaRexJobModel job)
        {

            job.Paused = false;
            m_connection.Update(job);
        }
        public int GetJobCount(bool bProcessed, bool bDeleted, bool bPaused)
        {
            // All three flags must match exactly. For example, (false, false, true) counts paused
            // jobs that are still pending. Error is not part of the filter.
            return m_connection.Table<SysaRexJobModel>().Where(y=>y.Processed==bProcessed && y.Deleted==bDeleted && y.Paused==bPaused).Count();
        }

        public void SetProcessed(SysaRexJobModel job)
        {
            job.Processed=true;
            m_connection.Update(job);
        }
        public SysaRexJobModel GetNextJob()
        {
            // Only jobs outside any collection and free of errors are picked. Paused is not tested
            // here.
            var jobs=m_connection.Table<SysaRexJobModel>().Where(y=>y.Processed==false && y.Deleted==false && y.CollectionGuid==Guid.Empty && y.Error==false);
            return jobs.FirstOrDefault();

        }

        public List<SysaRexJobModel> GetJobs()
        {
            var jobs=m_connection.Table<SysaRexJobModel>().Where(y=>y.Processed==false && y.Deleted==false);
            return jobs.ToList();
        }
        public List<SysaRexJobModel> GetCollectedJobs()
        {
            // Groups all pending collected jobs by the three ordering keys.
            var jobs = m_connection.Table<SysaRexJobModel>().Where(y => y.Processed == false && y.Deleted == false && y.Error==false && y.CollectionGuid!=Guid.Empty).OrderBy(y=>y.CollectionOrdering).OrderBy(y=>y.SendTime).OrderBy(y=>y.CollectionGuid);
            return jobs.ToList();
        }

        public List<SysaRexJobModel> GetCollectedJobs(Guid CollectionGuid)
        {
            var jobs = m_connection.Table<SysaRexJobModel>().Where(y => y.Processed == false && y.Deleted == false && y.Error == false && y.CollectionGuid == CollectionGuid).OrderBy(y=>y.CollectionOrdering).OrderBy(y=>y.SendTime);
            return jobs.ToList();
        }

        public void DeleteTempJobFiles(Guid guid)
        {
            List<SysaRexJobModel> jobs = m_connection.Table<SysaRexJobModel>().Where(y => y.CollectionGuid == guid).ToList();
            foreach(SysaRexJobModel job in jobs)
            {
                // The paths are built by plain concatenation with the queue folder.
                String FileJobPath = Program.GetLogonUserQueueFolder() + job.JobFileName;
                String FileAttachmentPath = Program.GetLogonUserQueueFolder() + BrareMex.Tools.FilenameHelper.GetFilename(job.AttachmentName);
                // Swaps the last four characters for ".pdf", so "x1.job" becomes "x1.pdf". The
                // name needs at least four characters.
                String FilePdfPath = Program.GetLogonUserQueueFolder() + job.JobFileName.Substring(0, job.JobFileName.Length - 4) + ".pdf";

                // Each delete has its own try, so a missing file does not stop the other two. The
                // rows remain in the table.
                try
                {
                    System.IO.File.Delete(FileJobPath);
                }
                catch { }
                try
                {
                    System.IO.File.Delete(FileAttachmentPath);
                }
                catch { }
                try
                {
                    System.IO.File.Delete(FilePdfPath);
                }
                catch { }
            }
        }

        public void MarkSelectedJobsAsDeleted(Guid guid)
        {
            // Mark Job as deleted (only)
            List<SysaRexJobModel> jobs = m_connection.Table<SysaRexJobModel>().Where(y => y.CollectionGuid == guid).ToList();
            foreach (SysaRexJobModel job in jobs)
            {
                MarkJobAsDeleted(job);
            }
        }

        public List<SysaRexJobModel> GetAllJobs()
        {
            var jobs=m_connection.Table<SysaRexJobModel>();
           return jobs.ToList();
        }

        public void RemoveAllJobsOlderThanSpecificDays(int MaxDays)
        {
            DateTime today = DateTime.Now;
            TimeSpan interval = new TimeSpan(MaxDays, 0, 0, 0);
            // With MaxDays 7, the bound is exactly seven days before now, and only jobs sent
            // earlier are removed.
            DateTime boundDate = today - interval;
            // The full list is loaded first, so removing rows does not disturb the loop.
            foreach(SysaRexJobModel job in GetAllJobs())
            {                
                if (job.SendTime< boundDate)
                    RemoveJob(job);

            }
        }

    }

    /// <summary>
    /// Maps the model onto the omtrayjob table in the queue file.
    /// </summary>
    [Table("omtrayjob")]
    public class SysaRexJobModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Receiver { get; set; }
        public string Subject { get; set; }
        public DateTime SendTime { get; set; }
        public string Originator {  get; set; }
        /// <summary>
        /// The unique constraint lets the database itself reject a second job with the same file
        /// name.
        /// </summary>
        [Unique,NotNull]
        public string JobFileName { get; set; }
        public string JobFileContent {  get; set; }
        public string AttachmentName { get; set; }
        public byte[] Attachment { get; set; }
        public int SendType {  get; set; }
        public bool Processed { get; set; }
        public bool Deleted { get; set; }
        public bool Paused { get; set; }
        public int Pages { get; set; }
        public Guid CollectionGuid { get; set; }    // Is Guid.Empty, if no Collection of Jobs is waiting for an action (Merge and Send, Edit,...)
        public int CollectionOrdering { get; set; } // Will be used for ordering in the collection
        public bool CollectedAndMerged {  get; set; }
        public String Errortext {  get; set; }
       
        public bool Error { get; set; }

        public SysaRexJobModel()
        {
        }


    }
}

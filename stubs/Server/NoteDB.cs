// Stand-in for the PELDEBEX.ServerCluster server's note service (not part of this module): notes,
// their files and comments, kept in the in-memory store of MemoryServer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.ServerCluster.Note
{
    [Serializable]
    public class Note
    {
        internal string Text;

        public Guid Id { get; internal set; }
        public string Subject { get; internal set; }
        public Guid OwnerId { get; internal set; }
        public DateTime CreatedOn { get; internal set; }
        public DateTime ModifiedOn { get; internal set; }
        public Guid CheckoutUserId { get; set; }
        public Guid CommentId { get; set; }
        public string Comment { get; internal set; }

        internal Note Clone()
        {
            return (Note)MemberwiseClone();
        }
    }

    /// <summary>
    /// A note read with its file: where the file was written.
    /// </summary>
    public class NoteLong
    {
        public string TempLoc { get; internal set; }
    }

    public interface INoteDB
    {
        event ProgressEventDlg OnProgress;
        IList<Note> ReadAll(EntityBase entity, EntityBase parent, DateTime from, DateTime to);
        NoteLong Read(Guid noteId, bool ifFile);
        Guid CheckOut(Guid noteId);
        Note Update(Note note, ItemNew itemNew);
        void CancelFileDownload();
    }

    internal class NoteDB : INoteDB
    {
        private const int ChunkSize = 8192;
        private readonly MemoryServer m_server;
        private volatile bool m_cancel;

        internal NoteDB(MemoryServer server)
        {
            m_server = server;
        }

        public event ProgressEventDlg OnProgress;

        /// <summary>
        /// The notes related to the entity, and to the parent when one is given, last modified
        /// within the range.
        /// </summary>
        public IList<Note> ReadAll(EntityBase entity, EntityBase parent, DateTime from, DateTime to)
        {
            DateTime fromUtc = from.ToUniversalTime(), toUtc = to.ToUniversalTime();
            lock (m_server.Lock)
            {
                return m_server.Notes.Where(n => IsRelated(n, entity) && (parent == null || IsRelated(n, parent))
                    && n.ModifiedOn >= fromUtc && n.ModifiedOn <= toUtc).Select(n => n.Clone()).ToList();
            }
        }

        private bool IsRelated(Note note, EntityBase entity)
        {
            return m_server.Relations.Any(r => r.Matches(entity.EntityType, entity.Id, ItemType.Note, note.Id));
        }

        /// <summary>
        /// With ifFile, writes the note's text to a temporary file in chunks, raising OnProgress after
        /// each; CancelFileDownload stops the writing.
        /// </summary>
        public NoteLong Read(Guid noteId, bool ifFile)
        {
            m_cancel = false;
            Note note = Find(noteId);
            NoteLong noteLong = new NoteLong();
            if (!ifFile) return noteLong;

            byte[] data = Encoding.UTF8.GetBytes(note.Text ?? "");
            noteLong.TempLoc = Path.Combine(Path.GetTempPath(), "PELDEBEX-" + Guid.NewGuid().ToString("N") + ".txt");
            using (FileStream stream = File.Create(noteLong.TempLoc))
            {
                for (int done = 0; done < data.Length; done += ChunkSize)
                {
                    if (m_cancel) break;
                    stream.Write(data, done, Math.Min(ChunkSize, data.Length - done));
                    ProgressEventDlg progress = OnProgress;
                    if (progress != null)
                        progress(this, new FileTransferEventArgs(Math.Min(done + ChunkSize, data.Length), data.Length, note.Subject));
                }
            }
            if (m_cancel)
            {
                File.Delete(noteLong.TempLoc);
                throw new OperationCanceledException();
            }
            return noteLong;
        }

        /// <summary>
        /// The signed-in user takes the note when nobody holds it; returns who holds it.
        /// </summary>
        public Guid CheckOut(Guid noteId)
        {
            lock (m_server.Lock)
            {
                Note note = Find(noteId);
                if (note.CheckoutUserId == Guid.Empty)
                    note.CheckoutUserId = m_server.UserId;
                return note.CheckoutUserId;
            }
        }

        /// <summary>
        /// Stores the comment; an empty one removes it.
        /// </summary>
        public Note Update(Note note, ItemNew itemNew)
        {
            lock (m_server.Lock)
            {
                Note stored = Find(note.Id);
                stored.Comment = string.IsNullOrEmpty(itemNew.Comment) ? null : itemNew.Comment;
                if (stored.Comment == null)
                    stored.CommentId = Guid.Empty;
                else if (stored.CommentId == Guid.Empty)
                    stored.CommentId = Guid.NewGuid();
                return stored.Clone();
            }
        }

        public void CancelFileDownload()
        {
            m_cancel = true;
        }

        private Note Find(Guid noteId)
        {
            lock (m_server.Lock)
            {
                Note note = m_server.Notes.Find(n => n.Id == noteId);
                if (note == null) throw new InvalidOperationException("The note does not exist: " + noteId);
                return note;
            }
        }
    }
}

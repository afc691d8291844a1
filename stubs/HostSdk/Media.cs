// Stand-in for the host SDK's media archive and its playback reader: the host records each
// camera's metadata frames and a picture, and the reader plays the frames back in time order.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Genetec.Sdk.Media.Video;

namespace Genetec.Sdk.Media.Video
{
    public enum EncodingType
    {
        Binary
    }

    public class MetadataStreamInfo
    {
        public MetadataStreamInfo(Guid mediaType, Guid streamId)
        {
            MediaType = mediaType;
            StreamId = streamId;
        }

        /// <summary>
        /// The kind of metadata the stream carries.
        /// </summary>
        public Guid MediaType { get; }
        public Guid StreamId { get; }
    }
}

namespace Genetec.Sdk.Media
{
    /// <summary>
    /// Host side: what the archiver recorded, metadata frames per stream and a picture per camera.
    /// </summary>
    public class MetadataArchive
    {
        private readonly Dictionary<Guid, SortedList<DateTime, byte[]>> m_frames = new Dictionary<Guid, SortedList<DateTime, byte[]>>();
        private readonly Dictionary<Guid, Image> m_pictures = new Dictionary<Guid, Image>();

        public void RecordFrame(Guid streamId, DateTime frameTime, byte[] data)
        {
            lock (m_frames)
            {
                if (!m_frames.ContainsKey(streamId))
                {
                    m_frames.Add(streamId, new SortedList<DateTime, byte[]>());
                }
                m_frames[streamId][frameTime] = data;
            }
        }

        public void RecordPicture(Guid cameraGuid, Image picture)
        {
            lock (m_pictures)
            {
                m_pictures[cameraGuid] = picture;
            }
        }

        internal List<KeyValuePair<DateTime, byte[]>> GetFrames(Guid streamId)
        {
            lock (m_frames)
            {
                SortedList<DateTime, byte[]> frames;
                return m_frames.TryGetValue(streamId, out frames) ? frames.ToList() : new List<KeyValuePair<DateTime, byte[]>>();
            }
        }

        internal Image GetPicture(Guid cameraGuid)
        {
            lock (m_pictures)
            {
                Image picture;
                return m_pictures.TryGetValue(cameraGuid, out picture) ? picture : null;
            }
        }
    }
}

namespace Genetec.Sdk.Media.Reader
{
    public class RawDataContent : IDisposable
    {
        public RawDataContent(DateTime frameTime, byte[] data)
        {
            FrameTime = frameTime;
            Data = new ArraySegment<byte>(data);
        }

        public DateTime FrameTime { get; }
        public EncodingType Format => EncodingType.Binary;
        public ArraySegment<byte> Data { get; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Plays back one metadata stream of the engine's archive, frame by frame from a seek time.
    /// </summary>
    public class PlaybackStreamReader : IDisposable
    {
        private readonly MetadataArchive m_archive;
        private readonly Guid m_streamId;
        private List<KeyValuePair<DateTime, byte[]>> m_frames;
        private int m_position;

        private PlaybackStreamReader(MetadataArchive archive, Guid streamId)
        {
            m_archive = archive;
            m_streamId = streamId;
        }

        public static PlaybackStreamReader CreateReader(IEngine engine, Guid cameraGuid, Guid streamId)
        {
            return new PlaybackStreamReader(((Engine)engine).Archive, streamId);
        }

        public Task ConnectAsync(CancellationToken token)
        {
            m_frames = m_archive.GetFrames(m_streamId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The next read gives the first frame at or after the time.
        /// </summary>
        public Task SeekAsync(DateTime time, CancellationToken token)
        {
            m_position = m_frames.TakeWhile(f => f.Key < time).Count();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gives null once the recording has no more frames.
        /// </summary>
        public Task<RawDataContent> ReadAsync(CancellationToken token)
        {
            if (m_position >= m_frames.Count)
            {
                return Task.FromResult<RawDataContent>(null);
            }
            var frame = m_frames[m_position++];
            return Task.FromResult(new RawDataContent(frame.Key, frame.Value));
        }

        public void Dispose()
        {
        }
    }
}

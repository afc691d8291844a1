/*
 * Pulls ONVIF XML metadata out of a camera's recorded metadata stream and turns it into event
 * records that carry text descriptions, counts, speeds or bounding boxes, then attaches thumbnails
 * to them. FetchMetadata reads one time window and puts each binary frame, decoded to a string,
 * into a private queue. ParseMetadataForEvents and ParseMetadata each take one string from that
 * queue per call, so any string is handled by only one of them. The first builds descriptive
 * events, batched and thinned by text similarity. The second builds one bounding-box event per
 * object. Both fill m_cameraEventsQueue, which CreateThumbnail drains one event per call into
 * m_cameraThumbnailEventsQueue after it fetches an image for the event's time.
 */
using Genetec.Sdk;
using Genetec.Sdk.Diagnostics.Logging.Core;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Events;
using Genetec.Sdk.Media.Reader;
using Genetec.Sdk.Media.Video;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Queries.Video;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace MiviVel
{
    class ONVIFMetadataParser
    {
        private readonly IEngine m_engine;
        /// <summary>
        /// Public, so callers can swap the camera; its Guid is stamped on every event built here,
        /// and FetchMetadata returns at once while it is null.
        /// </summary>
        public Camera m_camera;

        /// <summary>
        /// Static, so one value is shared by every parser instance; each constructor overwrites it,
        /// and the unit text appended to speeds follows whichever parser was constructed last.
        /// </summary>
        private static string m_speedMetric = "km/hr";
        /// <summary>
        /// Hands raw XML strings from FetchMetadata to the two parse methods; being a
        /// ConcurrentQueue, enqueue and dequeue can happen on different threads without a lock.
        /// </summary>
        private ConcurrentQueue<string> m_onvifXmlMetadataQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Events waiting for a thumbnail; parseXmlEventObj and parseXmlObj enqueue,
        /// CreateThumbnail dequeues one per call.
        /// </summary>
        public ConcurrentQueue<IxdalinMetadata> m_cameraEventsQueue = new ConcurrentQueue<IxdalinMetadata>();
        /// <summary>
        /// Events that received a Base64 snapshot in CreateThumbnail; this class only writes to it.
        /// </summary>
        public ConcurrentQueue<IxdalinMetadata> m_cameraThumbnailEventsQueue = new ConcurrentQueue<IxdalinMetadata>();
        /// <summary>
        /// Velocity entries keyed by object id, filled from Appearance attributes in
        /// handleVideoAnalytics and taken out again by findVelocity within the same frame.
        /// </summary>
        public ConcurrentQueue<IxdalinIVAObject> m_cameraIVAObject = new ConcurrentQueue<IxdalinIVAObject>();
        private Logger m_logger = Logger.CreateClassLogger(typeof(IxdalinMetadata));
        /// <summary>
        /// Receives every box that parseXmlObj converts.
        /// </summary>
        private List<IxdalinONVIFBoundingBox> m_onvifBoundingBox = new List<IxdalinONVIFBoundingBox>();
        /// <summary>
        /// Described events waiting for the next batch in handleVideoAnalytics; it is emptied each
        /// time a batch is sent on.
        /// </summary>
        private List<IxdalinMetadata> m_metadataCompacter = new List<IxdalinMetadata>();
        /// <summary>
        /// 3.6 and 2.23694 are the factors from metres per second to km/h and mph; each speed taken
        /// from the metadata is multiplied by this value and rounded.
        /// </summary>
        private float m_velocityMultiplier = 3.6f;
        /// <summary>
        /// The MediaType value FetchMetadata looks for when choosing which of the camera's metadata
        /// streams to read.
        /// </summary>
        private Guid m_onvifMetadataGuid = new Guid("b23f13aa-1f1d-4d87-865a-d1d706584504");

        /// <summary>
        /// When the last batch of analytics events left, or the parser was created.
        /// </summary>
        private DateTime m_dtLastBatch = DateTime.Now;

        /// <summary>
        /// The comparison is exact and case-sensitive: "km/hr" selects km/h, while anything else,
        /// including null, "km/h" or "KM/HR", selects mph and the 2.23694 factor.
        /// </summary>
        public ONVIFMetadataParser(IEngine engine, Camera camera, string metric)
        {
            m_engine = engine;
            m_camera = camera;
 
            if (metric != "km/hr")
            {
                m_velocityMultiplier = 2.23694f;
                m_speedMetric = "mph";
            }
            else
            {
                m_speedMetric = "km/hr";
                m_velocityMultiplier = 3.6f;
            }
        }

        /// <summary>
        /// Reads metadata frames from nMinutes before dtUtcNow up to dtUtcNow and queues their XML
        /// text for the parse methods. Being async void, the caller cannot await it or see its
        /// exceptions, so every failure is caught and logged here. For example, nMinutes = 5 seeks
        /// five minutes back and stops at the first frame stamped at or after dtUtcNow.
        /// </summary>
        public async void FetchMetadata(DateTime dtUtcNow, int nMinutes)
        {
            PlaybackStreamReader streamReader = null;
            CancellationTokenSource tokenSource = null;
            try
            {
                // A missing camera ends the call silently, before any reader is created.
                if (m_camera == null)
                {
                    return;
                }

                if (m_camera is null)
                {
                    return;
                }

                if (m_camera.MetadataStreams == null)
                {
                    m_logger.TraceInformation("Ixdalin Metadata plugin: MetadataStreams not available for " + m_camera.Name);
                    return;
                }

                // The null check above already returned, so this only catches a camera that has a
                // stream list but no entries.
                if (m_camera?.MetadataStreams?.Count == 0)
                {
                    m_logger.TraceInformation("Ixdalin Metadata plugin MetadataStreams count is 0 for " + m_camera.Name);
                    return;
                }

                bool bFoundOnvifMeta = false;
                Guid streamId = Guid.Empty;
                // The first stream whose MediaType matches is used; any further matching streams
                // are ignored.
                foreach (MetadataStreamInfo streamInfo in m_camera.MetadataStreams)
                {
                    if (streamInfo.MediaType == m_onvifMetadataGuid)
                    {
                        bFoundOnvifMeta = true;
                        streamId = streamInfo.StreamId;
                        break;
                    }
                }

                // Returning here leaves the reader and token source null, so the finally block
                // only has null-conditional calls to make.
                if (!bFoundOnvifMeta)
                {
                    return;
                }

                // The reader targets the chosen stream on this camera; it is disposed in the
                // finally block on every way out.
                streamReader = PlaybackStreamReader.CreateReader(m_engine, m_camera.Guid, streamId);
                tokenSource = new CancellationTokenSource();

                //Create ConnectAsync task and race 
                Task connectAsyncTask = streamReader.ConnectAsync(tokenSource.Token);
                // Connect and each read are each given one second. On a timeout, as on any other
                // way out, the finally below cancels the token and disposes the reader.
                if (await Task.WhenAny(connectAsyncTask, Task.Delay(TimeSpan.FromSeconds(1))) != connectAsyncTask)
                {
                    m_logger.TraceInformation("Ixdalin Metadata Search Plugin: ConnectAsync Timed out for " + m_camera.Name);
                    return;
                }

                // A negative nMinutes moves the start after dtUtcNow, so the first frame read
                // already meets the end condition and the loop stops after that frame.
                DateTime dtMinutesAgo = dtUtcNow - new TimeSpan(0, 0, nMinutes, 0, 0);
                // Unlike connect and read, the seek has no one-second race, so it waits until the
                // SDK completes or fails it.
                await streamReader.SeekAsync(dtMinutesAgo, tokenSource.Token);

                bool bLoop = true;

                // The loop also ends on a read timeout, a read exception or a null frame; in those
                // cases no further frames are queued.
                while (bLoop)
                {
                    RawDataContent rawDataContent = null;
                    try
                    {
                        //Create Start Task and race it to check for timeouts
                        Task<RawDataContent> readTask = streamReader.ReadAsync(tokenSource.Token);
                        if (await Task.WhenAny(readTask, Task.Delay(TimeSpan.FromSeconds(1))) != readTask)
                        {
                            m_logger.TraceInformation("Ixdalin Metadata Search Plugin: ReadAsync Timed out for " + m_camera.Name);
                            break;
                        }

                        // readTask has already completed here, so Result does not block; a faulted
                        // read throws and lands in the catch below.
                        rawDataContent = readTask.Result;
                    }
                    catch (Exception)
                    {
                        m_logger.TraceInformation("Ixdalin Metadata Search Plugin: Exception while reading RawDataContent for " + m_camera.Name);
                        break;
                    }

                    if (rawDataContent == null)
                    {
                        break;
                    }

                    // The frame that reaches the end time is still decoded and queued below,
                    // because bLoop is only checked before the next read.
                    if (rawDataContent.FrameTime >= dtUtcNow) //exit read loop if we have reached our end time
                    {
                        bLoop = false;
                    }

                    // Frames in any other format are skipped but still disposed.
                    if (rawDataContent.Format == EncodingType.Binary)
                    {
                        var arrData = rawDataContent.Data;
                        // Data is a segment of a larger buffer, so only Count bytes from Offset
                        // are copied; decoding the whole Array would take in bytes from outside
                        // this frame.
                        byte[] byteArr = new byte[arrData.Count];
                        System.Buffer.BlockCopy(arrData.Array, (int)arrData.Offset, byteArr, 0, (int)arrData.Count);
                        // The payload is decoded as UTF-8, the XML's default encoding.
                        string strXml = System.Text.Encoding.UTF8.GetString(byteArr);
                        m_onvifXmlMetadataQueue.Enqueue(strXml);
                    }
                    // Each frame is disposed once its bytes have been copied, so the queued string
                    // does not depend on the frame's buffer.
                    rawDataContent.Dispose();

                }
            }
            catch (NullReferenceException ex)
            {
                // m_camera was non-null when the method began, so its Name can be read in this
                // message unless it was changed while the method ran.
                m_logger.TraceWarning("Ixdalin Metadata plugin: NullReferenceException from : " + m_camera.Name + " "  + ex.ToString());
            }
            catch (Exception ex)
            {
                m_logger.TraceError("Ixdalin Metadata plugin: FetchMetadata returned exception: " + ex.ToString());
            }
            finally
            {
                // Cancelling before disposing lets any read still pending after a timeout see
                // cancellation before its reader goes away.
                tokenSource?.Cancel();
                tokenSource?.Dispose();
                streamReader?.Dispose();
            }
        }

        /// <summary>
        /// Takes one queued XML string and produces events from it in two parts:
        /// handleVideoAnalytics turns the frame's objects into a described event, and each Event
        /// notification becomes an event tagged with its topic. An empty queue, XML that does not
        /// load, or a failure while namespaces are set up ends the call with nothing produced.
        /// </summary>
        public void ParseMetadataForEvents()
        {
            string strXml = "";
            if (m_onvifXmlMetadataQueue.TryDequeue(out strXml) == false)
            {
                return;
            }

            XmlDocument xmldoc = new XmlDocument();
            try
            {
                // A malformed string is logged and dropped; it has already left the queue and is
                // not put back.
                xmldoc.LoadXml(strXml);
            }
            catch (Exception ex)
            {
                m_logger.TraceInformation("LoadXml failed " + ex.ToString());
                return;
            }

            XmlNode xDocElement = xmldoc.DocumentElement;
            XmlNamespaceManager nsmgr = null;

            try
            {//need this so that SelectSingleNode accepts XPath because xml seems to have namespaces now?
                nsmgr = new XmlNamespaceManager(xmldoc.NameTable);
            }
            catch (Exception ex)
            {
                m_logger.TraceInformation("XmlNamespaceManager failed " + ex.ToString());
                return;
            }

            if (nsmgr == null)
            {
                m_logger.TraceInformation("Cannot create XmlNamespaceManager");
                return;
            }

            // The root element's attributes are the only source of namespace prefixes for the
            // XPath queries below.
            XmlAttributeCollection ns = xDocElement.Attributes;

            try
            {
                // Each root attribute is registered with its local name as the prefix and its
                // value as the namespace; an xmlns:tt declaration, for example, becomes the "tt"
                // prefix used in every query. If the root declares no "tt" prefix, the XPath calls
                // that use it throw and are caught.
                foreach (XmlAttribute attribute in ns)
                {
                    nsmgr.AddNamespace(attribute.LocalName, attribute.Value);
                }
            }
            catch (Exception ex)
            {
                m_logger.TraceInformation("XmlAttribute failed " + ex.ToString());
                return;
            }

            //<VideoAnalytics
            //tt:VideoAnalytics
            // analytics metadata
            XmlNode xEventNode = null;
            try
            {
                // handleVideoAnalytics catches its own exceptions, so a failure in analytics still
                // lets the Event search run.
                this.handleVideoAnalytics(nsmgr, xDocElement);
                // The leading // searches the whole document and only the first Event element is
                // used.
                xEventNode = xDocElement.SelectSingleNode("//tt:Event", nsmgr);
            }

            catch (Exception ex)
            {
                m_logger.TraceInformation("XmlNode failed " + ex.ToString());
                return;
            }

            if (xEventNode == null)
            {
                return;
            }

            try
            {
                // Only NotificationMessage elements that are direct children of that Event are
                // read.
                foreach (XmlNode xNotification in xEventNode.SelectNodes("wsnt:NotificationMessage", nsmgr))
                {
                    // Each notification is read from its own Topic and Message and handed on as an
                    // event whose tag is the matched topic text.
                    string localTopic = xNotification.SelectSingleNode("wsnt:Topic", nsmgr).InnerText.Trim();
                    // The pattern skips the "tns1:" prefix and the first path segment and captures
                    // the rest. For example, "tns1:RuleEngine/Field-Detector/ObjectsInside"
                    // captures "Field-Detector/ObjectsInside", which the replacements below turn
                    // into "Field Detector: ObjectsInside".
                    string pattern = @"tns1:[A-Za-z0-9_]+\/([A-Za-z0-9_\/-]+)";
                    RegexOptions options = RegexOptions.Multiline;
                    string matchValue = null;
                    // With several matches in one topic, the last one wins; with none, matchValue
                    // stays null and the notification yields no event.
                    foreach (Match m in Regex.Matches(localTopic, pattern, options))
                    {
                        matchValue = m.Groups[1].ToString().Replace("-", " ").Replace("_", " ").Replace("/", ": ");

                    }



                    XmlNode eventMsg = xNotification.SelectSingleNode("wsnt:Message", nsmgr);

                    // A notification with no inner Message throws on the Attributes access, and
                    // the catch below then drops this and all later notifications.
                    XmlAttributeCollection timeAttributes = eventMsg.SelectSingleNode("tt:Message", nsmgr).Attributes;
                    // Without a UtcTime attribute, the event keeps this DateTime.Now value as its
                    // time.
                    DateTime xmlTimeUtc = DateTime.Now;
                    foreach (XmlAttribute attribute in timeAttributes)
                    {
                        if (attribute.LocalName == "UtcTime")
                        {
                            // DateTime.Parse follows the current culture and converts an offset or
                            // "Z" suffix to local time; ToUniversalTime then brings the value back
                            // to UTC.
                            DateTime dtIvaTime = DateTime.Parse(attribute.Value);
                            xmlTimeUtc = dtIvaTime.ToUniversalTime();
                            break;
                        }
                    }

                    if (matchValue != null)
                    {
                        // Topic events carry no speeds or counts, so all nine numeric values are
                        // zero.
                        this.parseXmlEventObj(matchValue, xmlTimeUtc, 0, 0, 0, 0, 0, 0, 0, 0, 0, nsmgr);
                    }
                }
            }
            catch (Exception ex)
            {
                // One failing notification ends the loop, so notifications after it in the same
                // document are not processed.
                m_logger.TraceInformation("XML parsing object failed " + xEventNode.ToString() + "  " + xEventNode.InnerText.ToString() + " " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds one text description for the first analytics Frame, covering every object's
        /// class, speed and vehicle information. It counts vehicle and person classes, tidies and
        /// reorders the text into lines, and adds the result to m_metadataCompacter. When a batch
        /// is due, near-duplicate neighbours are removed and the rest go to m_cameraEventsQueue.
        /// Any exception is logged and ends the method, and the frame yields no event.
        /// </summary>
        private void handleVideoAnalytics(XmlNamespaceManager xmlNamespaceManager, XmlNode documentElement)
        {
            XmlNode xVideoNode = null;
            try
            {
                xVideoNode = documentElement.SelectSingleNode("//tt:VideoAnalytics", xmlNamespaceManager);
            }
            catch (Exception ex)
            {
                m_logger.TraceInformation("XmlNode failed " + ex.ToString());
                return;
            }

            if (xVideoNode == null)
            {
                return;
            }

            try
            {
                // Because the path starts with //, the first Frame anywhere in the document is
                // taken, not only one under xVideoNode.
                XmlNode xFrame = xVideoNode.SelectSingleNode("//tt:Frame", xmlNamespaceManager);
                if (xFrame == null)
                {
                    return;
                }
                XmlAttributeCollection timeAttributes = xFrame.Attributes;
                DateTime xmlTimeUtc = DateTime.Now;
                foreach (XmlAttribute attribute in timeAttributes)
                {
                    if (attribute.LocalName == "UtcTime")
                    {
                        DateTime dtIvaTime = DateTime.Parse(attribute.Value);
                        xmlTimeUtc = dtIvaTime.ToUniversalTime();
                        break;
                    }
                }

                // These accumulate over every object of the frame; only the final combination
                // becomes an event.
                string strObjClass = "";
                string strVehInfo = "";
                int obj_id = 0;
                int speed = 0;
                string strDetailedInfo = "";
                string strOtherTypes = "";
                string humanSpeedString = "";
                int humanSpeed = 0;
                bool bIsHuman = false;
                int vehSpeed1 = 0;
                int vehSpeed2 = 0;
                int vehSpeed3 = 0;
                int iTotalSpeeds = 0;

                // Only direct Object children of the Frame are visited.
                foreach (XmlNode xObj in xFrame.SelectNodes("tt:Object", xmlNamespaceManager))
                {
                    foreach (XmlAttribute xAttr in xObj.Attributes)
                    {
                        // obj_id is declared outside the loop, so an object with no ObjectId keeps
                        // the previous object's id; a non-numeric id throws and drops the whole
                        // frame.
                        if (xAttr.LocalName == "ObjectId")
                        {
                            obj_id = Convert.ToInt32(xAttr.Value);
                        }
                    }

                    // Every velocity attribute is queued with the current object's id so
                    // findVelocity can retrieve it a few lines later. AllowDecimalPoint accepts no
                    // sign, exponent or surrounding space, so "-1.5" throws and the whole frame is
                    // dropped.
                    foreach (XmlAttribute xAtt in xObj.SelectSingleNode("tt:Appearance", xmlNamespaceManager)?.Attributes?.Cast<XmlAttribute>() ?? Enumerable.Empty<XmlAttribute>())
                    {
                        if (xAtt.LocalName == "velocity")
                        {
                            IxdalinIVAObject ivaObj = new IxdalinIVAObject();
                            ivaObj.ObjectId = obj_id;
                            float velocity = float.Parse(xAtt.Value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                            ivaObj.Velocity = velocity;
                            ivaObj.Area = 0;
                            m_cameraIVAObject.Enqueue(ivaObj);
                        }
                    }

                    XmlNode xAppearance = xObj.SelectSingleNode("tt:Appearance", xmlNamespaceManager);

                    // Objects with no Appearance add nothing to the description.
                    if (xAppearance != null)
                    {
                        bIsHuman = false;
                        XmlNode xLocClass = xAppearance.SelectSingleNode("tt:Class", xmlNamespaceManager);
                        string strClass = "";
                        if (xLocClass != null)
                        {
                            XmlNode xLocClassCandName = xLocClass.SelectSingleNode("tt:ClassCandidate", xmlNamespaceManager);

                            if (xLocClassCandName != null)
                            {
                                XmlNode xLocClassType = xLocClassCandName.SelectSingleNode("tt:Type", xmlNamespaceManager);
                                if (xLocClassType != null)
                                {
                                    // Class types build up with a leading space per object; two
                                    // people and a car give " Human Human Car", and the counts
                                    // below rely on these repeats.
                                    strObjClass += " " + xLocClassType.InnerText;
                                    strClass = xLocClassType.InnerText;

                                    if (xLocClassType.InnerText == "Human")
                                    {
                                        bIsHuman = true;
                                    }
                                }
                            }
                            XmlNode xLocExtension = xLocClass.SelectSingleNode("tt:Extension", xmlNamespaceManager);

                            if (xLocExtension != null)
                            {
                                XmlNode xOtherTypes = xLocExtension.SelectSingleNode("tt:OtherTypes", xmlNamespaceManager);

                                if (xOtherTypes != null)
                                {
                                    // The indexer selects the first child whose qualified name is
                                    // "tt:Type".
                                    string strOtherType = xOtherTypes["tt:Type"]?.InnerText;

                                    // This condition is always true because of ||. A missing type
                                    // therefore falls through, and a null strOtherType gets appended
                                    // as empty text.
                                    if (strOtherType != null || strOtherType != "")
                                    {
                                        if(strOtherType == "Human")
                                        {
                                            bIsHuman = true;
                                        }
                                        // An extra type is added only when it differs from the
                                        // object's candidate type, so a "Human" candidate with a
                                        // "Human" extra type is counted once.
                                        if (strClass != strOtherType)
                                        {
                                            strOtherTypes = strOtherTypes + " " + strOtherType;
                                        }
                                        
                                    }
                                }
                            }
                            // Speed is only worked out for objects that have a Class element.
                            // findVelocity removes the matching entry, so each velocity is used
                            // once; a velocity of 10.0 gives 36 in km/h and 22 in mph after
                            // rounding.
                            speed = (int)Math.Round(findVelocity(obj_id) * m_velocityMultiplier);
                            // Only the first three positive non-person speeds are stored in the
                            // slots; later ones still raise iTotalSpeeds and still appear in the
                            // text.
                            if(speed > 0 && !bIsHuman)
                            {
                                switch(iTotalSpeeds)
                                {
                                    case 0:
                                        vehSpeed1 = speed;
                                        break;
                                    case 1:
                                        vehSpeed2 = speed;
                                        break;
                                    case 2:
                                        vehSpeed3 = speed;
                                        break;
                                }
                                iTotalSpeeds++;
                            }
                            else if(bIsHuman)
                            {
                                // For people, the text records humanSpeed rather than each new
                                // speed. With speeds 20, 12 and 30 in turn, humanSpeed goes 20,
                                // then 12 (since 20 > 12 and 20 > 15), then stays 12. The text
                                // becomes "Person speed: 20km/hr 12km/hr 12km/hr". Setting speed
                                // to 0 keeps person speeds out of the "Speed" text below.
                                if(speed > 0)
                                {
                                    if(humanSpeed > 0)
                                    {
                                        if(humanSpeed > speed && humanSpeed > 15)
                                        {
                                            humanSpeed = speed;
                                            if(humanSpeedString == "")
                                            {
                                                humanSpeedString = "Person speed: " + humanSpeed.ToString() + m_speedMetric;
                                                speed = 0;
                                            }
                                            else
                                            {
                                                humanSpeedString = humanSpeedString + " " + humanSpeed.ToString() + m_speedMetric;
                                                speed = 0;
                                            }

                                        }
                                        else
                                        {
                                            if (humanSpeedString == "")
                                            {
                                                humanSpeedString = "Person speed: " + humanSpeed.ToString() + m_speedMetric;
                                                speed = 0;
                                            }
                                            else
                                            {
                                                humanSpeedString = humanSpeedString + " " + humanSpeed.ToString() + m_speedMetric;
                                                speed = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        humanSpeed = speed;
                                        if (humanSpeedString == "")
                                        {
                                            humanSpeedString = "Person speed: " + humanSpeed.ToString() + m_speedMetric;
                                            speed = 0;
                                        }
                                        else
                                        {
                                            humanSpeedString = humanSpeedString + " " + humanSpeed.ToString() + m_speedMetric;
                                            speed = 0;
                                        }
                                    }
                                }
                                // The flag is cleared so the next object starts its own person
                                // check.
                                bIsHuman = false;
                            }

                            // Only positive non-person speeds reach this text, for example " Speed
                            // 36km/hr" per vehicle.
                            if (speed > 0)
                            {
                                strDetailedInfo = strDetailedInfo + " Speed " + speed.ToString() + m_speedMetric;
                            }
                        }

                        // Every child of VehicleInfo adds its text behind a "Likelihood :" marker,
                        // which is stripped again after the description is assembled.
                        XmlNode xVehicleInfo = xAppearance.SelectSingleNode("tt:VehicleInfo", xmlNamespaceManager);
                        if (xVehicleInfo != null)
                        {
                            foreach (XmlNode xNode in xVehicleInfo)
                            {
                                if (xNode != null)
                                {
                                    if (xNode.InnerText != null || xNode.InnerText != "")
                                    {
                                        strVehInfo = strVehInfo + " " + "Likelihood :" + xNode.InnerText;
                                    }

                                }
                            }
                        }
                    }
                }

                // speed holds only the last object's value here, so the check rests mainly on the
                // class and speed text that built up over all objects.
                if (speed != 0 || strDetailedInfo != "" || strObjClass != "")
                {
                    // The counts below are taken from this combined text before repeated words are
                    // removed, so each object's class occurrence is counted.
                    string strDescription = strObjClass + strOtherTypes + strDetailedInfo;

                    // Counting is case-sensitive and by substring, so "Car" would also be counted
                    // inside a longer word containing it.
                    int iCarCount = CountStringOccurrences(strDescription, "Car");
                    int iTruckCount = CountStringOccurrences(strDescription, "Truck");
                    int iBusCount = CountStringOccurrences(strDescription, "Bus");
                    int iBikeCount = CountStringOccurrences(strDescription, "Bike");
                    int iHumanCount = CountStringOccurrences(strDescription, "Human");
                    int iFaceCount = CountStringOccurrences(strDescription, "Face");
                    // "Vehical" is matched exactly as written, so only class text spelled that way
                    // is counted and relabelled.
                    int iVehCount = CountStringOccurrences(strDescription, "Vehical");
                    int iSpeedCount = CountStringOccurrences(strDescription, "Speed");

                    // Split by spaces and use HashSet to remove duplicates
                    char[] whiteSpace = new char[] { ' ' };
                    // Repeated words are dropped ignoring case, so "Human Human Car Speed 36km/hr
                    // Speed 36km/hr" becomes "Human Car Speed 36km/hr". Two vehicles with equal
                    // speeds therefore show one number, while the counts above keep the repeats.
                    var words = new HashSet<string>(strDescription.Split(whiteSpace, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);
                    strDescription = string.Join(" ", words);

                    strDescription = strDescription.Replace("   ", " ");
                    strDescription = strDescription.Replace("  ", " ");

                    // The one remaining "Human" word becomes the person heading followed by any
                    // person-speed line, for example "Class : Person count 2\nPerson speed:
                    // 20km/hr".
                    if (iHumanCount > 1)
                    {
                        strDescription = strDescription.Replace("Human", "Class : Person count " + iHumanCount.ToString() + "\n" + humanSpeedString + "\n");
                    }
                    else
                    {
                        strDescription = strDescription.Replace("Human", "Class : Person count 1\n" +  humanSpeedString + "\n");
                    }

                    if (iFaceCount > 1)
                    {
                        strDescription = strDescription.Replace("Face", "Face: count " + iFaceCount.ToString() + "\n");
                    }
                    else
                    {
                        strDescription = strDescription.Replace("Face", "Face\n");
                    }

                    if (iVehCount > 1)
                    {
                        strDescription = strDescription.Replace("Vehical", "Class : Vehicle count " + iVehCount.ToString() + "\n");
                    }
                    else
                    {
                        strDescription = strDescription.Replace("Vehical", "Class : Vehicle\n");
                    }

                    // After repeated words are removed only one "Speed" word remains, so with two
                    // speeds " Speed 36km/hr 50km/hr" turns into a single "Detected speeds :"
                    // heading followed by both values.
                    if (iSpeedCount > 1)
                    {
                        strDescription = strDescription.Replace("Speed", "\nDetected speeds : " );
                    }
                    else
                    {
                        strDescription = strDescription.Replace("Speed", "\nSpeed");
                    }

                    // These replacements pull stray spaces and blank lines out of the line breaks
                    // that the class labels just inserted.
                    strDescription = strDescription.Replace("\n  \n", "\n");
                    strDescription = strDescription.Replace("\n \n", "\n");
                    strDescription = strDescription.Replace("\n  ", "\n");
                    strDescription = strDescription.Replace("\n ", "\n");
                    strDescription = strDescription.Replace("\n\n", "\n");

                    // Removing the marker leaves only the likelihood texts, which are then
                    // stripped of repeated words the same way as the description.
                    strVehInfo = strVehInfo.Replace("Likelihood :", "");
                    if (strVehInfo != "")
                    {
                        var vehs = new HashSet<string>(strVehInfo.Split(whiteSpace, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);
                        strVehInfo = string.Join(" ", vehs);

                        // A single vehicle-info word that names the only vehicle of its class is
                        // shown as a plain line; anything else is shown behind "Likelihood: ".
                        if ((strVehInfo == "Bus" && iBusCount == 1) || (strVehInfo == "Car" && iCarCount == 1) || (strVehInfo == "Truck" && iTruckCount == 1) || ((strVehInfo.Contains("Motor") || strVehInfo.Contains("Bike")) && iBikeCount == 1))
                        {
                            strVehInfo = "\n" + strVehInfo;
                        }
                        else
                        {
                            strVehInfo = "\nLikelihood: " + strVehInfo;
                        }

                    }

                    // A vehicle class seen more than once gets its own count line; a single
                    // mention is removed, since the vehicle-info line already names it.
                    if (iBusCount > 1)
                    {
                        strDescription = strDescription.Replace("Bus", "Bus : count " + iBusCount.ToString() + "\n");
                    }
                    else
                    {
                        strDescription = strDescription.Replace("Bus", "");
                    }

                    if (iBikeCount > 1)
                    {
                        strDescription = strDescription.Replace("Bike", "Bike : count " + iBikeCount.ToString() + "\n");
                    }
                    else
                    {
                        strDescription = strDescription.Replace("Bike", "");
                    }

                    if (iCarCount > 1)
                    {
                        strDescription = strDescription.Replace("Car", "Car : count " + iCarCount.ToString() + "\n");
                    }
                    else
                    {
                        strDescription = strDescription.Replace("Car", "");
                    }

                    if (iTruckCount > 1)
                    {
                        strDescription = strDescription.Replace("Truck", "Truck : count " + iTruckCount.ToString() + "\n");
                    }
                    else
                    {
                        strDescription = strDescription.Replace("Truck", "");
                    }

                    // The combined text goes through the same tidying again, because removing
                    // single vehicle words can leave new runs of spaces and line breaks.
                    string strCurrent = (strDescription + strVehInfo).Replace("\n\n\n", "\n").Replace("\n\n", "\n").Replace("\n  \n", "\n").Replace("\n \n", "\n").Replace("\n  ", "\n").Replace("\n ", "\n").Replace("\n\n", "\n").Replace("\n\n\n", "\n");

                    // Lines are reordered to: person class, person speed, vehicle class, any other
                    // lines in their original order, then likelihood, a single speed line and the
                    // detected-speeds line last.
                    string[] strArray = strCurrent.Split(new[] { "\n" }, StringSplitOptions.None);
                    List<string> modifiedList = new List<string>();
                    string strLikelihoodText = "";
                    string strSpeedText = "";
                    string strDetectedSpeedsText = "";
                    foreach (string strPart in strArray)
                    {

                        if (strPart.Contains("Class : Person")) //This person refers to a regular person not a <human-like>.
                        {
                            modifiedList.Insert(0, strPart); //Make insert at start
                        }
                        else if (strPart.Contains("Person speed"))
                        {
                            modifiedList.Insert(1, strPart); //Make insert after person count
                        }
                        else if (strPart.Contains("Class : Vehicle"))
                        {
                            // With exactly two lines already present, the vehicle line goes in
                            // third only if the second mentions a person; otherwise it is not
                            // added.
                            if(modifiedList.Count == 2) //This means that there is a Class Person present in the string (first inserted at 0), and also Speeds inserted at 1. so inserting Class : Vehicle after that.
                            {
                                if (modifiedList.ElementAt(1).Contains("Person"))
                                {
                                    modifiedList.Insert(2, strPart); //Make insert after person speeds
                                }
                            }
                            else if(modifiedList.Count == 1)//No Speed detection but we have a person class - so add it after person class
                            {
                                if (modifiedList.ElementAt(0).Contains("Person"))
                                {
                                    modifiedList.Insert(1, strPart); //no speed string so directly add it after person class (0)
                                }
                            }
                            else //no person class and no speed string
                            {
                                // This also runs when more than two lines already exist, putting
                                // the vehicle line first.
                                modifiedList.Insert(0, strPart); //Make insert at start
                            }
                            
                        }
                        else if (strPart.Contains("Likelihood"))
                        {
                            // Only the last likelihood line is kept; the same holds for the two
                            // speed lines below.
                            strLikelihoodText = strPart; //added later, after all other list items
                        }
                        else if (strPart.Contains("Detected speeds"))
                        {
                            strDetectedSpeedsText = strPart; //added last
                        }
                        else if (strPart.Contains("Speed"))
                        {
                            strSpeedText = strPart; //added later, after likelihood
                        }
                        else
                        {
                            modifiedList.Add(strPart);
                        }
                    }

                    //Adding stuff after all list items are added back in proper order
                    if (strLikelihoodText != "")
                    {
                        modifiedList.Add(strLikelihoodText);
                    }

                    if (strSpeedText != "")
                    {
                        modifiedList.Add(strSpeedText);
                    }
                    if (strDetectedSpeedsText != "")
                    {
                        modifiedList.Add(strDetectedSpeedsText);
                    }

                    string strResult = string.Join("\n", modifiedList.ToArray());

                    // EventType and CustomTag both hold the final text; the vehicle speeds come
                    // from the three slots filled above.
                    IxdalinMetadata evt = new IxdalinMetadata();
                    evt.CameraName = m_camera.Guid;
                    evt.EventTime = xmlTimeUtc;
                    evt.EventType = strResult;
                    evt.CustomTag = strResult;
                    evt.HumanSpeed = humanSpeed;
                    evt.VehicleSpeed1 = vehSpeed1;
                    evt.VehicleSpeed2 = vehSpeed2;
                    evt.VehicleSpeed3 = vehSpeed3;
                    evt.CarCount = iCarCount;
                    evt.TruckCount = iTruckCount;
                    evt.BusCount = iBusCount;
                    evt.BikeCount = iBikeCount;
                    evt.HumanCount = iHumanCount;
                    evt.boundingBox = new IxdalinONVIFBoundingBox();

                    // The event waits here with earlier ones until a batch is due.
                    m_metadataCompacter.Add(evt);

                    int iCount = m_metadataCompacter.Count;
                    // Batching happens only when ten events have built up, or when more than 60
                    // seconds have passed since the last batch.
                    if (iCount >= 10 || (DateTime.Now - m_dtLastBatch).TotalSeconds > 60)
                    {
                        m_dtLastBatch = DateTime.Now;
                        List<IxdalinMetadata> filteredMetadata = new List<IxdalinMetadata>();
                        // Batches always have at least one event, since one was just added.
                        filteredMetadata.Add(m_metadataCompacter.ElementAt(0));
                        bool bItemFound = false;

                        // Event 0 is always kept. Event i+1 is dropped only when it is a near
                        // duplicate of event i, the one just before it.
                        for (int i = 0; i < iCount-1; i++)
                        {
                            // Only neighbours are compared, so in A, B, C where B duplicates A and
                            // C duplicates B, only A is sent even if C differs from A.
                            bItemFound = this.MetadataCompare(m_metadataCompacter.ElementAt(i), m_metadataCompacter.ElementAt(i + 1));

                            if (bItemFound == false)
                            {
                                filteredMetadata.Add(m_metadataCompacter.ElementAt(i + 1));
                            }
                        }

                        // Clearing before sending means the next batch starts empty even if
                        // sending throws.
                        m_metadataCompacter.Clear();

                        foreach (var item in filteredMetadata)
                        {
                            // Each kept event is rebuilt as a new record and queued for a
                            // thumbnail.
                            this.parseXmlEventObj(item.CustomTag, item.EventTime, item.HumanSpeed, item.VehicleSpeed1, item.VehicleSpeed2, item.VehicleSpeed3, item.CarCount, item.BusCount, item.TruckCount, item.BikeCount, item.HumanCount, xmlNamespaceManager);
                        }

                        filteredMetadata.Clear();
                    }
                }

                speed = 0;
                strDetailedInfo = "";
                strObjClass = "";
                strOtherTypes = "";
                strVehInfo = "";
                obj_id = 0;
            }
            catch (Exception ex)
            {
                m_logger.TraceInformation("Ixdalin Object Search Plugin: HandleVideoAnalytics XmlNode exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Treats two events as near duplicates when they come from the same camera, are less than
        /// 300 seconds apart in either order, and their normalised descriptions score above 0.4 in
        /// CalculateSimilarity. Normalising removes line breaks, turns colons into spaces and
        /// removes the word "count", so two count lines that differ only in their number compare as
        /// nearly equal.
        /// </summary>
        public bool MetadataCompare(IxdalinMetadata x, IxdalinMetadata y)
        {
            string strX = x.CustomTag;
            string strY = y.CustomTag;
            
                strX = strX.Replace("\n", "");
                strX = strX.Replace(":", " ");
                // Colons have already become spaces by this point, so this replacement finds no
                // text to remove.
                strX = strX.Replace("Likelihood:", "");
                strX = strX.Replace("count", "");

                strY = strY.Replace("\n", "");
                strY = strY.Replace(":", " ");
                strY = strY.Replace("Likelihood:", "");
                strY = strY.Replace("count", "");

            if (x.CameraName == y.CameraName)
            {
                // Taking the absolute difference makes the comparison independent of argument
                // order.
                if (Math.Abs((x.EventTime - y.EventTime).TotalSeconds) < 300)
                {
                    var similarity = CalculateSimilarity(strX, strY);
                    return similarity > 0.4f; // It's okay if strX or strY is empty, that the same as the other string but just less than 40% matching
                }
            }

            return false;
        }


        /// <summary>
        /// Classic edit distance: cell [i, j] holds the fewest single-character inserts, deletes or
        /// substitutions turning the first i characters of source into the first j of target.
        /// CalculateSimilarity returns early for null, empty and equal strings, so only the matrix
        /// path is reached from there. Memory grows with the product of the two lengths.
        /// </summary>
        private int ComputeLevenshteinDistance(string source, string target)
        {
            if (source == null || target == null) return 0;
            if (source.Length == 0 || target.Length == 0) return 0;
            if (source == target) return source.Length;

            int sourceLength = source.Length;
            int targetLength = target.Length;
            if (sourceLength == 0)
                return targetLength;
            if (targetLength == 0)
                return sourceLength;
            // Create a matrix of (sourceLength + 1) x (targetLength + 1)
            int[,] distanceMatrix = new int[sourceLength + 1, targetLength + 1];

            // Initialize the first column and first row of the matrix
            for (int i = 0; i <= sourceLength; distanceMatrix[i, 0] = i++) ;
            // Row 0 and column 0 give the cost of building a prefix from nothing, one edit per
            // character.
            for (int j = 0; j <= targetLength; distanceMatrix[0, j] = j++) ;

            for (int i = 1; i <= sourceLength; i++)
            {
                for (int j = 1; j <= targetLength; j++)
                {
                    // "Car" against "Bar" differs only in the first character, so the final cell
                    // is 1.
                    int cost = (target[j - 1] == source[i - 1]) ? 0 : 1;

                    distanceMatrix[i, j] = Math.Min(
                        Math.Min(distanceMatrix[i - 1, j] + 1, distanceMatrix[i, j - 1] + 1),
                        distanceMatrix[i - 1, j - 1] + cost
                    );
                }
            }

            return distanceMatrix[sourceLength, targetLength];
        }
        /// <summary>
        /// Turns edit distance into a score from 0 to 1 relative to the longer string. An empty or
        /// null string scores 0, so it never counts as a duplicate. Equal strings score 1 without
        /// building the matrix.
        /// </summary>
        private double CalculateSimilarity(string source, string target)
        {
            if (source == null || target == null) return 0;
            if (source.Length == 0 || target.Length == 0) return 0;
            if (source == target) return 1;

            int distance = ComputeLevenshteinDistance(source, target);
            // For "Car Speed 36km/hr" against "Car Speed 50km/hr", both 17 characters with
            // distance 2, the score is 1 - 2/17, about 0.88.
            return 1.0 - (double)distance / Math.Max(source.Length, target.Length);
        }

        /// <summary>
        /// Counts matches that do not overlap, scanning left to right: "Car Car" holds "Car" twice
        /// and "aaaa" holds "aa" twice. IndexOf with a string argument uses the current culture and
        /// is case-sensitive.
        /// </summary>
        public static int CountStringOccurrences(string text, string pattern)
        {
            // Loop through all instances of the pattern in the string
            int count = 0;
            int indexPattern = 0;
            while ((indexPattern = text.IndexOf(pattern, indexPattern)) != -1)
            {
                // Jumping past the whole match is what keeps the counted matches from overlapping.
                indexPattern += pattern.Length;
                count++;
            }
            return count;
        }

        /// <summary>
        /// Wraps a description with its time, speeds and counts into an event that has an empty
        /// bounding box, and queues it for a thumbnail.
        /// </summary>
        private void parseXmlEventObj(string ivaRule, DateTime xmlTimeUtc, int humanSpeed, int speed1, int speed2, int speed3, int CarCount, int BusCount, int TruckCount, int BikeCount, int HumanCount, XmlNamespaceManager nsmgr)
        {
            IxdalinMetadata evt = new IxdalinMetadata();
            evt.CameraName = m_camera.Guid;
            evt.EventTime = xmlTimeUtc;
            evt.EventType = ivaRule;
            evt.CustomTag = ivaRule;
            evt.HumanSpeed = humanSpeed;
            evt.VehicleSpeed1 = speed1;
            evt.VehicleSpeed2 = speed2;
            evt.VehicleSpeed3 = speed3;
            evt.CarCount = CarCount;
            evt.BusCount = BusCount;
            evt.TruckCount = TruckCount;
            evt.HumanCount = HumanCount;
            evt.BikeCount = BikeCount;
            evt.boundingBox = new IxdalinONVIFBoundingBox();
            m_cameraEventsQueue.Enqueue(evt);
        }

        /// <summary>
        /// Looks up the queued velocity for an object id and removes it. It checks at most the
        /// entries present when the call starts and returns at the first match, leaving the entries
        /// behind it untouched. Non-matching entries whose id is not more than 50 above objectId
        /// are thrown away, so a search for 12 keeps an entry with id 70 but discards one with id
        /// 40. Returns 0 when nothing matches.
        /// </summary>
        private float findVelocity(int objectId)
        {
            IxdalinIVAObject ivaObj = null;
            try
            {
                // The bound is read once, so each entry queued at the start is checked once, whether
                // it is discarded or re-enqueued.
                for (int i = 0, iQueued = m_cameraIVAObject.Count; i < iQueued; i++)
                {
                    if (m_cameraIVAObject.TryDequeue(out ivaObj))
                    {
                        if (ivaObj.ObjectId == objectId)
                        {
                            // The velocity comes back in the camera's own unit; the caller applies
                            // m_velocityMultiplier.
                            return ivaObj.Velocity;
                        }
                        else if (ivaObj.ObjectId - 50 > objectId) //Keep objects far ahead of the searched id, discard the rest
                        {
                            m_cameraIVAObject.Enqueue(ivaObj);
                        }
                    }
                }

            }
            catch (Exception)
            {
                return 0f;
            }

            return 0f;
        }


        /// <summary>
        /// Takes one queued XML string and turns each object's BoundingBox in the first analytics
        /// Frame into a box event, using the document's Translate and Scale values. Any failure
        /// before the objects are reached logs and ends the call.
        /// </summary>
        public void ParseMetadata()
        {
            string strXml = "";
            if (m_onvifXmlMetadataQueue.TryDequeue(out strXml) == false)
            {
                return;
            }

            XmlDocument xmldoc = new XmlDocument();
            try
            {
                xmldoc.LoadXml(strXml);
            }
            catch (Exception ex)
            {
                m_logger.TraceInformation("LoadXml failed " + ex.ToString());
                return;
            }

            XmlNode xDocElement = xmldoc.DocumentElement;
            XmlNamespaceManager nsmgr = null;

            try
            {//need this so that SelectSingleNode accepts XPath because xml seems to have namespaces now?
                nsmgr = new XmlNamespaceManager(xmldoc.NameTable);
            }
            catch (Exception ex)
            {
                m_logger.TraceInformation("XmlNamespaceManager failed " + ex.ToString());
                return;
            }

            if (nsmgr == null)
            {
                m_logger.TraceInformation("Cannot create XmlNamespaceManager");
                return;
            }

            XmlAttributeCollection ns = xDocElement.Attributes;

            try
            {                
                foreach (XmlAttribute attribute in ns)
                {
                    nsmgr.AddNamespace(attribute.LocalName, attribute.Value);
                }
            }
            catch (Exception ex)
            {
                m_logger.TraceInformation("XmlAttribute failed " + ex.ToString());
                return;
            }
            
            //<VideoAnalytics
            //tt:VideoAnalytics
            // analytics metadata
            XmlNode xVideoNode = null;
            try
            {
                // Documents with no VideoAnalytics element are logged with their full text and
                // produce nothing.
                xVideoNode = xDocElement.SelectSingleNode("//tt:VideoAnalytics", nsmgr);
            }
            
            catch (Exception ex)
            {
                m_logger.TraceInformation("XmlNode failed " + ex.ToString());
                return;
            }

            if (xVideoNode == null)
            {
                m_logger.TraceInformation("Cannot create XmlNode " + xDocElement.InnerText);
                return;
            }

            //<Frame Index="SEQ6V" iFrame="true" Blur="">
            XmlNode xFrame = null;
            try
            {
                // A missing Frame leaves xFrame null, so the attribute read below throws and the
                // method returns.
                xFrame = xDocElement.SelectSingleNode("//tt:VideoAnalytics/tt:Frame", nsmgr);
            }

            catch (Exception ex)
            {
                m_logger.TraceInformation("SelectSingleNode failed " + ex.ToString());
                return;
            }

            string strXmlTime = "";
            try
            {
                // The frame must carry a UtcTime attribute; without it nothing is produced for
                // this document.
                strXmlTime = xFrame.Attributes["UtcTime"].Value;
            }
            catch(Exception ex)
            {
                strXml.Replace("\n", " ");
                m_logger.TraceInformation("No Xml attributes failed " + ex.ToString());
                return;
            }

            DateTime xmlTimeUtc = System.DateTime.Now;
            try
            {
                 // If the time does not parse, the objects still go through with the local
                 // DateTime.Now set above.
                 xmlTimeUtc = System.DateTime.Parse(strXmlTime).ToUniversalTime();
            }
            catch(Exception ex)
            {
                strXml.Replace("\n", " ");
                m_logger.TraceInformation("Parsing ONVIF UTC timestamp failed " + ex.ToString());
            }
                       
            XmlNode xTransNode = null;
            try
            {
                // The // search looks through the whole document, so the first Translate anywhere
                // is used; with none, the offsets stay 0.
                xTransNode = xFrame.SelectSingleNode("//tt:Transformation/tt:Translate", nsmgr);
            }

            catch (Exception ex)
            {
                m_logger.TraceInformation("SelectSingleNode failed " + ex.ToString());
                return;
            }
            
            //Xml attributes are specified as string format according to document
            //Xml format x and y -0.5000 to 0.4412
            //X axis 0.0  to 1.0 represent -1 to 1 in Ixdalin
            //Y axis 0.0 to 1.0 represent 1 to -1 in Ixdalin
            string strTransX = "";
            double fTransX = 0.0;
            double fTransY = 0.0;
            try 
            { 
                if (xTransNode != null)
                {
                    strTransX = xTransNode.Attributes["x"].Value;
                    string strTransY = xTransNode.Attributes["y"].Value;
                    // The values use a dot as decimal separator whatever the system's culture.
                    fTransX = double.Parse(strTransX, CultureInfo.InvariantCulture);
                    fTransY = double.Parse(strTransY, CultureInfo.InvariantCulture);
                }
            }

            catch(Exception ex)
            {
                strXml.Replace("\n", " ");
                m_logger.TraceInformation("XmlNode parsing failed " + ex.ToString());
            }

            XmlNode xScaleNode = null;
            try
            {
                // With no Scale node both factors stay 0, so every coordinate is multiplied to 0
                // and each box collapses to the translated point.
                xScaleNode = xFrame.SelectSingleNode("//tt:Transformation/tt:Scale", nsmgr);
            }

            catch (Exception ex)
            {
                m_logger.TraceInformation("ONVIF transformation scale parsing failed " + ex.ToString());
                return;
            }

            string strScaleX = "";
            double fScaleX = 0.0;
            double fScaleY = 0.0;
            try
            {
                if (xScaleNode != null)
                {
                    strScaleX = xScaleNode.Attributes["x"].Value;
                    string strScaleY = xScaleNode.Attributes["y"].Value;
                    fScaleX = double.Parse(strScaleX, CultureInfo.InvariantCulture);
                    fScaleY = double.Parse(strScaleY, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                strXml.Replace("\n", " ");
                m_logger.TraceInformation("Onvif bounding box x and y parse failed " + ex.ToString());
            }

            //<Object ObjectId="12070">
            //  <Appearance>
            //    <Shape>
            //      <BoundingBox
            //        left="-0.1092"
            //        bottom="-0.0765"
            //        right="0.0629"
            //        top="0.0561" />
            //<Appearance>
            //    <Shape>
            //        <Polygon>
            //            <Point x = "-0.4224" y="0.0993" />
            //            < Point x="-0.3453" y="0.0993" />
            //            < Point x="-0.3294" y="0.0048" />
            //            < Point x="-0.4496" y="0.0099" />
            //                   </Polygon>
            //        </Shape>
            try
            {
                // An exception from one object ends the loop, so the objects after it in the same
                // frame are not converted.
                foreach (XmlNode xObj in xFrame.SelectNodes("tt:Object", nsmgr))
                {
                    this.parseXmlObj(xObj, fTransX, fTransY, fScaleX, fScaleY, strXml, xmlTimeUtc, nsmgr);
                }
            }
            catch (Exception ex)
            {
                m_logger.TraceInformation("XML parsing object failed " + ex.ToString());
            }
        }

        /// <summary>
        /// Converts one object's BoundingBox from the ONVIF range to the SDK range and queues it as
        /// an event. The steps are: scale, translate, halve, shift by 0.5, then flip y. With scale
        /// 1 and translate 0, left -0.1092 becomes 0.4454 and top 0.0561 becomes 1 - 0.52805 =
        /// 0.47195.
        /// </summary>
        private void parseXmlObj(XmlNode objNode, double fTransX, double fTransY, double fScaleX, double fScaleY, string meta, DateTime xmlTimeUtc, XmlNamespaceManager nsmgr)
        {
            IxdalinONVIFBoundingBox boundingBox = new IxdalinONVIFBoundingBox();

            try
            {
                string objectId = objNode.Attributes["ObjectId"].Value;
                // A missing or non-numeric ObjectId drops only this object, without logging.
                boundingBox.ObjectId = long.Parse(objectId);
            }
                
            catch (Exception)
            {
                return;
            }

            //<Object ObjectId="35">
            boundingBox.Ticks = xmlTimeUtc.Ticks;
            XmlNode xShape = null;
            try
            {                            
                xShape = objNode.SelectSingleNode("tt:Appearance/tt:Shape/tt:BoundingBox", nsmgr);
            }

            catch (Exception)
            {
                return;
            }

            // An object with no BoundingBox, such as a polygon, is skipped.
            if (xShape == null)
            {
                return;
            }

            // A missing edge attribute throws here without a local catch, which ends
            // ParseMetadata's loop over the remaining objects.
            string attributeString = xShape.Attributes["left"].Value;
            boundingBox.left = double.Parse(attributeString, CultureInfo.InvariantCulture);
            attributeString = xShape.Attributes["top"].Value;
            boundingBox.top = double.Parse(attributeString, CultureInfo.InvariantCulture);
            attributeString = xShape.Attributes["right"].Value;
            boundingBox.right = double.Parse(attributeString, CultureInfo.InvariantCulture);
            attributeString = xShape.Attributes["bottom"].Value;
            boundingBox.bottom = double.Parse(attributeString, CultureInfo.InvariantCulture);


            boundingBox.left *= fScaleX;
            boundingBox.top *= fScaleY;
            boundingBox.right *= fScaleX;
            boundingBox.bottom *= fScaleY;

            //add the amount of translation :
            //0.500	indicates	the	center	of	the	screen	on	the	x	axis
            boundingBox.left += fTransX;
            boundingBox.top += fTransY;
            boundingBox.right += fTransX;
            boundingBox.bottom += fTransY;

            //in	order	to	transform	the	coordinates	into	the	format	used	by	the	SDK	(and	the	RCP+),	divide	each	value	by	2.
            boundingBox.left /= 2;
            boundingBox.top /= 2;
            boundingBox.right /= 2;
            boundingBox.bottom /= 2;

            //add	0.5	to	each	values,	so	as	the	range	start	from	0.0	to	1.0	instead	of	-0.5	to	0.5
            boundingBox.left += 0.5;
            boundingBox.top += 0.5;
            boundingBox.right += 0.5;
            boundingBox.bottom += 0.5;
            // Flipping y makes 0 the top of the image; before this, larger values pointed up.
            boundingBox.top = 1.0 - boundingBox.top;
            boundingBox.bottom = 1.0 - boundingBox.bottom;

            m_onvifBoundingBox.Add(boundingBox);

            XmlNode xImageRefNode = null;
            try
            {
                xImageRefNode = objNode.SelectSingleNode("tt:Appearance/tt:ImageRef", nsmgr);
            }

            catch (Exception)
            {
            }

            meta.Replace("\n", " ");

            try
            {
                objNode.SelectSingleNode("tt:Appearance/tt:Class/tt:Type", nsmgr);
            }

            catch (Exception)
            {
            }
           
            try
            {
                objNode.SelectSingleNode("tt:Appearance", nsmgr);
            }

            catch (Exception)
            {
            }


            IxdalinMetadata evt = new IxdalinMetadata();
            evt.CameraName = m_camera.Guid;
            evt.EventTime = xmlTimeUtc;
            // Every box event carries the same fixed type text, and the object is told apart by
            // its tag.
            evt.EventType = "Demo Object Event";
            // The tag is the object id in upper-case hexadecimal, so id 35 becomes "23".
            evt.CustomTag = boundingBox.ObjectId.ToString("X");
            evt.HumanSpeed = 0;
            evt.boundingBox = boundingBox;
            m_cameraEventsQueue.Enqueue(evt);         
        }


        /// <summary>
        ///  Create thumbnail based on timestamp from ONVIF metadata
        /// </summary>
        public async void CreateThumbnail()
        {
            IxdalinMetadata evt = null;

            try
            {
                if (m_cameraEventsQueue.TryDequeue(out evt))
                {
                    byte[] thumbnail = await GetThumbnail(m_camera.Guid, evt);
                    if (thumbnail != null)
                    {
                        // The image bytes are stored as Base64 text on the event itself before it
                        // moves to the thumbnail queue.
                        evt.Snapshot = Convert.ToBase64String(thumbnail);
                        m_cameraThumbnailEventsQueue.Enqueue(evt);
                    }
                }
                
            }
            catch (Exception ex)
            {
                m_logger.TraceError("CreateThumbnail failed " + ex.ToString());
            }
           
        }

        /// <summary>
        /// Asks the SDK for a video thumbnail between the event time and five seconds later, and
        /// returns the bytes of the first result row. Any failure, including a query of the wrong
        /// type or an empty result, is logged and yields null.
        /// </summary>
        private async Task<byte[]> GetThumbnail(Guid cameraGuid, IxdalinMetadata metadata)
        {
            DateTime eventTime = metadata.EventTime;

            try
            {
                VideoThumbnailQuery query = m_engine.ReportManager.CreateReportQuery(ReportType.VideoThumbnail) as VideoThumbnailQuery;

                if (query != null)
                {
                    query.QueryTimeout = 100000;
                    query.AddTimestampRange(cameraGuid, eventTime, eventTime.AddSeconds(5), 1, 100);

                    IAsyncResult qResult = query.BeginQuery(null, null);

                    // FromAsync wraps the Begin/End pair so the completed query can be awaited;
                    // EndQuery's result becomes queryResult.
                    QueryCompletedEventArgs queryResult = await Task<QueryCompletedEventArgs>.Factory.FromAsync(qResult, (asyncResult) => { return query.EndQuery(asyncResult); });

                    // Only the first row is used, so further thumbnails in the range are ignored.
                    byte[] imageArray = queryResult.Data.Rows[0]["Thumbnail"] as byte[];
                    if (imageArray == null)
                    {
                        m_logger.TraceError("Thumbnail Image null for time " + eventTime.ToString());
                    }

                    return imageArray.ToArray();
                }
            }
            catch (Exception ex)
            {
                m_logger.TraceInformation("GetThumbnail failed " + ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Reads a millisecond count from the third underscore-separated part of an image name,
        /// keeping only its digits, and adds it to the Unix epoch. From the example name,
        /// "162203086" gives about 45 hours after the epoch. A name with fewer than three parts or
        /// with no digits there falls back to local DateTime.Now.
        /// </summary>
        private DateTime GetUtcDateTime(string strImgRef)
        {
            long lMs;
            DateTime updateDt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            try
            {             
                //IxdalinONVIF_20180801_162203086
                lMs = long.Parse(Regex.Replace(strImgRef.Split('_')[2], @"\D", ""));
                updateDt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                updateDt = updateDt.AddMilliseconds(lMs);

            }
            catch (Exception)
            {
                updateDt = DateTime.Now;
            }

            return updateDt;
        }


    }
}

/*
 * Manages the plugin's event database. It supplies the creation script, takes connection settings,
 * reports health, purges rows older than a cutoff, stores camera events and answers filtered event
 * searches. The constructor wires one connection factory into an OnvifObjectDBHandler and sets up
 * the DateTime handling and AutoMapper configuration. SetDatabaseInformation must then give that
 * factory its settings before any connection can be made. Stores map an IxdalinCameraEvents to an
 * OnvifObjectDBModel and hand it to the handler's Insert. Searches go through
 * GetAllEventsWithFilters, which calls private helpers that each build an ANDed predicate group of
 * camera, inclusive time window, tag pattern and optional speed bounds, then concatenates their
 * rows and maps the list back in one call.
 */
using System;
using System.Collections.Generic;
using Dapper;
using Genetec.Sdk.Diagnostics.Logging.Core;
using Genetec.Sdk.Plugin;
using Genetec.Sdk.Plugin.Objects;
using PluginCommon.Filters;
using PluginCommon.Models;
using PluginPersistence.Contracts;
using PluginPersistence.Handlers;
using PluginPersistence.Helpers;
using PluginPersistence.Models;
using AutoMapper;
using DapperExtensions;
using System.Data;

namespace PluginPersistence.Modules
{
    /// <summary>
    /// Database handler for the plugin
    /// <para>Simple wrapper to contain all methods to handle the DB</para>
    /// <para>TO BE USED AS SINGLETON ONLY</para>
    /// </summary>
    public class DbManager : DatabaseManager, IDbManager
    {
        /// <summary>
        /// Class logger. In the code shown it records only insert failures from AddCameraObject.
        /// </summary>
        private Logger m_logger = Logger.CreateClassLogger(typeof(DbManager));
        /// <summary>
        /// A single factory shared with m_objectDBHandler. SetDatabaseInformation updates it in
        /// place, and GetStatus takes its probe connections from it.
        /// </summary>
        private readonly IConnectionFactory m_connectionFactory;
        /// <summary>
        /// Every insert, query and retention delete in this class goes through this handler, which
        /// is built on m_connectionFactory.
        /// </summary>
        private readonly OnvifObjectDBHandler m_objectDBHandler;
        /// <summary>
        /// Instance mapper assigned by InitializeMapDbModels from the configuration that maps
        /// CameraName explicitly.
        /// </summary>
        private Mapper m_mapper;

        #region Constructor
        /// <summary>
        /// The type handler and mapper set-up run once for each instance; the class notes it is
        /// meant to be used as a singleton.
        /// </summary>
        public DbManager()
        {
            // The factory must exist before the handler below is built, because the handler
            // receives it in its constructor. It has no settings until SetDatabaseInformation
            // runs.
            m_connectionFactory = new ConnectionFactory();
            // Dapper type handlers are registered process-wide. This affects every DateTime that
            // Dapper maps in the process, not only this class's queries.
            SqlMapper.AddTypeHandler<DateTime>(new DateTimeTypeHandler());
            // The handler gets the same factory instance, so later configuration updates reach it
            // without rebuilding the handler.
            m_objectDBHandler = new OnvifObjectDBHandler(m_connectionFactory);
            // Mapping setup runs last. AddCameraObject and GetAllEventsWithFilters depend on the
            // static configuration it installs.
            InitializeMapDbModels();
        }
        #endregion Constructor

        /// <summary>
        /// Builds the creation script from the embedded CreateDatabase resource text.
        /// String.Replace is ordinal and case-sensitive, so only the exact uppercase placeholder is
        /// substituted, and a resource without it comes back unchanged.
        /// </summary>
        public override string GetSpecificCreationScript(string databaseName)
        {
            // Every occurrence of DATABASE_NAME in the script is replaced by the name given.
            return Properties.Resources.CreateDatabase.Replace("DATABASE_NAME", databaseName);
        }

        /// <summary>
        /// The handler holds this same factory, so one call here reconfigures both the health probe
        /// and every query and delete made afterwards.
        /// </summary>
        public override void SetDatabaseInformation(DatabaseConfiguration databaseConfiguration)
        {
            // The connection factory must receive the configuration before GetStatus or any query
            // can connect.
            m_connectionFactory.UpdateInformation(databaseConfiguration);
        }

        /// <summary>
        /// Iterator method: the threshold object is created only when the caller enumerates the
        /// sequence, and each enumeration creates a new one. Its name "Regular" is the key that
        /// DatabaseCleanup compares against.
        /// </summary>
        public override IEnumerable<DatabaseCleanupThreshold> GetDatabaseCleanupThresholds()
        {
            // This is the only threshold offered: enabled, with a default of 90 days.
            yield return new DatabaseCleanupThreshold("Regular", "Regular Cleanup", true, 90);
        }

        /// <summary>
        /// The name must equal the threshold name yielded by GetDatabaseCleanupThresholds; any
        /// other name does nothing.
        /// </summary>
        public override void DatabaseCleanup(string name, int retentionPeriod)
        {
            // String equality here is ordinal and case-sensitive, so "regular" counts as another
            // name. A negative retentionPeriod moves the cutoff forward in time: -2 gives now plus
            // two days.
            if (name == "Regular")
            {
                // The cutoff is taken in UTC. With retentionPeriod 90, rows dated before now minus
                // 90 days are passed for deletion. A retention of 0 uses the current instant as
                // the cutoff.
                m_objectDBHandler.DeleteWithRetentionDatetime(DateTime.UtcNow.AddDays(-retentionPeriod));
            }
        }

        /// <summary>
        /// Unlike DatabaseCleanup, this method has no name check and does no UTC conversion, so the
        /// caller chooses both the cutoff and its DateTimeKind.
        /// </summary>
        public void DeleteWithRetentionTimestamp(DateTime retentionTimeStamp)
        {
            // The value reaches the same handler call that DatabaseCleanup uses, unchanged.
            m_objectDBHandler.DeleteWithRetentionDatetime(retentionTimeStamp);
        }

        /// <summary>
        /// Builds two AutoMapper setups, an instance mapper stored in m_mapper and the static
        /// Mapper configuration, each mapping both ways between the database model and the event
        /// type.
        /// </summary>
        private void InitializeMapDbModels()
        {
            // The first map reads from the database model. CameraName is set explicitly from the
            // source's CameraName, and all other members are matched by name.
            var config = new MapperConfiguration(cfg =>
            { //you can use profiles too
                cfg.CreateMap<OnvifObjectDBModel, IxdalinCameraEvents>()
                        .ForMember(dest => dest.CameraName, opt => opt.MapFrom(src => src.CameraName));
                // Reverse map, which builds the database model from an event using name matching
                // only.
                cfg.CreateMap<IxdalinCameraEvents, OnvifObjectDBModel>();
            });
            // The instance mapper is bound to this configuration, and the static setup below does
            // not alter it.
            m_mapper = new Mapper(config);
            // The static configuration is the one used by the Map calls in this class. It is
            // global to the AppDomain, so initializing it again replaces any earlier
            // configuration.
            Mapper.Initialize(cfg => {
                // Used by AddCameraObject to turn an incoming event into the row model before
                // insert.
                cfg.CreateMap<IxdalinCameraEvents, OnvifObjectDBModel>();
                // Used by GetAllEventsWithFilters. AutoMapper maps the list there element by
                // element through this map, and CameraName is matched by name because this setup
                // has no explicit member rule.
                cfg.CreateMap<OnvifObjectDBModel, IxdalinCameraEvents>();
            });
        }

        /// <summary>
        /// Reports health without running any query: the only test is that a connection could be
        /// obtained and then disposed.
        /// </summary>
        public DbStatus GetStatus()
        {
            try
            {
                // Opening and disposing a connection acts as the health probe. Any exception,
                // including one from an unconfigured factory, reports Error.
                using (m_connectionFactory.GetNewConnection())
                {
                    // Returning inside the using block still disposes the connection before the
                    // value reaches the caller.
                    return DbStatus.Ready;
                }
            }
            catch (Exception)
            {
                // The exception is discarded without logging, so the status value is all the
                // caller learns about the failure.
                return DbStatus.Error;
            }
        }
        
        /// <summary>
        /// Returns the new row index, or 0 on any failure. The DataException below is caught by
        /// this method's own handler and logged, so callers never see it and must check for 0.
        /// </summary>
        public int AddCameraObject(IxdalinCameraEvents onvifObjectEvent)
        {
            // Starting at 0 means that a failure before Insert assigns index, such as a mapping
            // error, returns 0.
            int index = 0;
            try
            {
                // This uses the static Mapper configured in InitializeMapDbModels, not m_mapper.
                var converted = Mapper.Map<IxdalinCameraEvents, OnvifObjectDBModel>(onvifObjectEvent);
                // index is assigned before the check below, so a result such as -1 is returned as
                // -1 rather than 0. Only values of 1 or more mean a row was stored.
                index = m_objectDBHandler.Insert(converted);
                // An index below 1 is treated as a failed insert even when no exception was
                // raised.
                if (index < 1)
                {
                    // Example: Insert returns 0. This line logs once and the throw jumps to the
                    // catch, which logs a second entry with the exception text. The method then
                    // returns 0.
                    m_logger.TraceError("DB insert resulted in index < 1 throw error");
                    throw new DataException("Add onvif object: Insert did not return valid index");
                }
            }
            catch (Exception e)
            {
                // Catches every exception type from mapping, from insert or from the check above.
                // e.ToString() puts the stack trace into the log entry.
                m_logger.TraceError("Error camera object to DB", e.ToString());
            }
            return index;
        }
        /// <summary>
        /// Runs in three stages. First come queries for the event-type flags (object, motion alarm,
        /// crossing line). Next come tag-only category queries or speed-bounded ones, depending on
        /// the speed text. Last, all collected rows are mapped once. Rows keep flag order, then
        /// camera order: with cameras A and B, motion alarm and car ticked and no speed text, the
        /// list holds motion A, motion B, car A, car B. A null filter throws at its first read, and
        /// a null selectedCameras throws at the first loop that runs.
        /// </summary>
        public IEnumerable<IxdalinCameraEvents> GetAllEventsWithFilters(IList<Guid> selectedCameras, DateTime startDateTime, DateTime endDateTime, IxdalinCameraReportFilter filter)
        {
            // Set by every branch that issues queries. It alone decides between a null result and
            // a mapped list.
            bool eventFound = false;

            // Rows are gathered as database models and converted in one mapping at the end, so no
            // helper's result is mapped on its own.
            var listEvents = new List<OnvifObjectDBModel>();

            // Each selected flag issues its own query per camera and appends the rows. A row that
            // matches several selected flags is returned once per flag.
            if (filter.IsCheckedObject)
            {
                // Flags are independent. Object and crossing line ticked together run two queries
                // per camera, and both result sets are appended.
                eventFound = true;
                // An empty camera list issues no queries. eventFound is still set, so the result
                // is an empty list rather than null.
                foreach (Guid selectedCamera in selectedCameras)
                {
                    // One query per camera, so three cameras mean three round trips for this flag
                    // alone.
                    listEvents.AddRange(GetObjectEvent(selectedCamera, startDateTime, endDateTime));
                }
            }

            // Motion alarm rows are added whether or not speed text was given, because
            // GetMotionAlarm takes no speed bounds.
            if (filter.IsMotionAlarm)
            {
                eventFound = true;
                // Each camera gets its own query rather than one query over the camera list, so
                // work grows with cameras times ticked flags.
                foreach (Guid selectedCamera in selectedCameras)
                {
                    listEvents.AddRange(GetMotionAlarm(selectedCamera, startDateTime, endDateTime));
                }
            }

            // Crossing-line rows also ignore the speed text. They are appended after object and
            // motion rows and before any category rows.
            if (filter.IsCrossingLine)
            {
                eventFound = true;
                foreach (Guid selectedCamera in selectedCameras)
                {
                    listEvents.AddRange(GetCrossingLine(selectedCamera, startDateTime, endDateTime));
                }
            }

            // && binds tighter than ||, so this reads as (both null) or (both empty). A mix such
            // as Lower null and Upper "" fails both tests and falls into the speed branch, where
            // both bounds take their defaults of 0 and 1000.
            if (filter.LowerSpeedValue == null && filter.UpperSpeedValue == null || filter.LowerSpeedValue == "" && filter.UpperSpeedValue == "")
            {
                // With all six object types ticked and no speed bounds, no tag filter is applied.
                // Every event in the time range is returned, including motion alarms, line
                // crossings and object events already added above.
                if (filter.IsCheckedHuman && filter.IsCheckedVehicle && filter.IsCheckedBus && filter.IsCheckedCar && filter.IsCheckedBike && filter.IsCheckedBicycle)
                {
                    // Face is not part of the all-six test. With all six ticked, face rows still
                    // arrive through GetAllFromDB, because that query applies no tag filter.
                    eventFound = true;
                    foreach (Guid selectedCamera in selectedCameras)
                    {
                        listEvents.AddRange(GetAllFromDB(selectedCamera, startDateTime, endDateTime));
                    }
                }
                else
                {
                    // Reached when any of the six categories is unticked, and each ticked one runs
                    // its own tag query. With Human and Car ticked and two cameras, four queries
                    // run: %Person% and %Car% for each camera.
                    if (filter.IsCheckedHuman)
                    {
                        eventFound = true;
                        foreach (Guid selectedCamera in selectedCameras)
                        {
                            listEvents.AddRange(GetHuman(selectedCamera, startDateTime, endDateTime));
                        }
                    }

                    // Through this flag a row is included only if its tag contains Truck. Bus,
                    // car, bike and bicycle rows come from their own flags.
                    if (filter.IsCheckedVehicle)
                    {
                        eventFound = true;
                        foreach (Guid selectedCamera in selectedCameras)
                        {
                            listEvents.AddRange(GetVehicle(selectedCamera, startDateTime, endDateTime));
                        }
                    }

                    // Face has no place in the all-six test, so ticking face alone or with a
                    // partial set of categories always lands in this branch.
                    if (filter.IsCheckedFace)
                    {
                        eventFound = true;
                        foreach (Guid selectedCamera in selectedCameras)
                        {
                            listEvents.AddRange(GetFace(selectedCamera, startDateTime, endDateTime));
                        }
                    }

                    if (filter.IsCheckedBus)
                    {
                        eventFound = true;
                        foreach (Guid selectedCamera in selectedCameras)
                        {
                            listEvents.AddRange(GetBus(selectedCamera, startDateTime, endDateTime));
                        }
                    }
                    
                    if (filter.IsCheckedCar)
                    {
                        eventFound = true;
                        foreach (Guid selectedCamera in selectedCameras)
                        {
                            listEvents.AddRange(GetCar(selectedCamera, startDateTime, endDateTime));
                        }
                    }

                    if (filter.IsCheckedBike)
                    {
                        eventFound = true;
                        foreach (Guid selectedCamera in selectedCameras)
                        {
                            listEvents.AddRange(GetBike(selectedCamera, startDateTime, endDateTime));
                        }
                    }

                    if (filter.IsCheckedBicycle)
                    {
                        eventFound = true;
                        foreach (Guid selectedCamera in selectedCameras)
                        {
                            listEvents.AddRange(GetBicycle(selectedCamera, startDateTime, endDateTime));
                        }
                    }
                }
            }
            else
            {
                // Speed bounds default to 0 and 1000 when missing or empty. For example, Lower
                // "20" with Upper "" filters 20..1000, and Lower "" with Upper "60" filters 0..60.
                // The null checks just below are superseded by the if/else that follows.
                int lowerSpeed = 0;
                int upperSpeed = 0;
                if(filter.UpperSpeedValue == null)
                {
                    upperSpeed = 1000;
                }
                if (filter.LowerSpeedValue == null)
                {
                    lowerSpeed = 0;
                }

                // Int32.Parse accepts surrounding spaces and a sign, so " 20 " gives 20 and "-5"
                // gives -5. Whitespace-only text such as " " is neither null nor empty and throws
                // FormatException.
                if (filter.LowerSpeedValue != "" && filter.LowerSpeedValue != null)
                {
                    // Int32.Parse throws FormatException on non-numeric text and OverflowException
                    // past int range. Neither is caught in this method, so the exception
                    // propagates to the caller.
                    lowerSpeed = Int32.Parse(filter.LowerSpeedValue);
                }
                else
                {
                    // Empty text also lands here, so a Lower of "" behaves exactly like a missing
                    // lower bound.
                    lowerSpeed = 0;
                }
                if (filter.UpperSpeedValue != "" && filter.UpperSpeedValue != null)
                {
                    // The two bounds are not compared with each other. Lower "60" with Upper "20"
                    // gives a range no value satisfies, so every speed-bounded query below returns
                    // nothing, while rows from the event-type flags stay.
                    upperSpeed = Int32.Parse(filter.UpperSpeedValue);
                }
                else
                {
                    // With no usable upper text, the bound is 1000, so rows whose checked speed
                    // field exceeds 1000 are excluded.
                    upperSpeed = 1000;
                }

                // When all six categories are ticked, vehicle rows come from per-slot queries that
                // apply no tag filter, so any row whose speed slot is in range is returned.
                // IsCheckedFace is not consulted on this path.
                if (filter.IsCheckedHuman && filter.IsCheckedVehicle && filter.IsCheckedBus && filter.IsCheckedCar && filter.IsCheckedBike && filter.IsCheckedBicycle)
                {
                    // Each camera gets four queries here: one on human speed and one for each
                    // vehicle speed slot.
                    eventFound = true;
                    foreach (Guid selectedCamera in selectedCameras)
                    {
                        // Results are concatenated without de-duplication. A row whose
                        // VehicleSpeed1 and VehicleSpeed2 are both in range is added once for each
                        // slot.
                        listEvents.AddRange(GetHumanWithSpeed(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                        // This slot-1 query has no tag predicate. A Person row whose VehicleSpeed1
                        // is in range is returned here, and again by the human query if its
                        // HumanSpeed is also in range.
                        listEvents.AddRange(GetVehicleSpeedOne(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                        listEvents.AddRange(GetVehicleSpeedTwo(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                        // With two cameras, this case issues eight queries in all.
                        listEvents.AddRange(GetVehicleSpeedThree(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                    }
                }
                else
                {
                    // For a partial selection, Human adds one bounded query per camera, and each
                    // vehicle category adds three, one per speed slot.
                    if (filter.IsCheckedHuman)
                    {
                        eventFound = true;
                        foreach (Guid selectedCamera in selectedCameras)
                        {
                            // Human rows are bounded on HumanSpeed only. Their vehicle slots are
                            // not read.
                            listEvents.AddRange(GetHumanWithSpeed(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                        }
                    }

                    if (filter.IsCheckedVehicle)
                    {
                        eventFound = true;
                        foreach (Guid selectedCamera in selectedCameras)
                        {
                            // The three slot queries are ORed by concatenation. A truck matches if
                            // any one of its three speeds is in range, and appears once for each
                            // slot that matches.
                            listEvents.AddRange(Truck_Speed_1(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                            listEvents.AddRange(Truck_Speed_2(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                            listEvents.AddRange(Truck_Speed_3(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                        }
                    }

                    if (filter.IsCheckedFace)
                    {
                        eventFound = true;
                        foreach (Guid selectedCamera in selectedCameras)
                        {
                            // Face rows are bounded on HumanSpeed, the same field as Human, not on
                            // any vehicle slot.
                            listEvents.AddRange(GetFaceWithSpeed(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                        }
                    }

                    if (filter.IsCheckedBus)
                    {
                        eventFound = true;
                        foreach (Guid selectedCamera in selectedCameras)
                        {
                            // Example: a bus row has slots 30, 70 and 0. With range 20..60 only
                            // slot 1 matches, so the row appears once. With range 0..100 all three
                            // slots match, so it appears three times.
                            listEvents.AddRange(Bus_Speed_1(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                            listEvents.AddRange(Bus_Speed_2(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                            listEvents.AddRange(Bus_Speed_3(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                        }
                    }

                    if (filter.IsCheckedCar)
                    {
                        eventFound = true;
                        foreach (Guid selectedCamera in selectedCameras)
                        {
                            // Car follows the same three-slot pattern. A car with 25 in every slot
                            // and range 20..30 is appended three times.
                            listEvents.AddRange(Car_Speed_1(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                            listEvents.AddRange(Car_Speed_2(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                            listEvents.AddRange(Car_Speed_3(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                        }
                    }

                    if (filter.IsCheckedBike)
                    {
                        eventFound = true;
                        foreach (Guid selectedCamera in selectedCameras)
                        {
                            // Bike runs one query per slot, each on its own VehicleSpeed field,
                            // and any slot in range brings the row in.
                            listEvents.AddRange(Bike_Speed_1(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                            listEvents.AddRange(Bike_Speed_2(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                            listEvents.AddRange(Bike_Speed_3(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                        }
                    }

                    if (filter.IsCheckedBicycle)
                    {
                        eventFound = true;
                        foreach (Guid selectedCamera in selectedCameras)
                        {
                            // Bicycle follows the same per-slot pattern with the %Bicycle% tag.
                            listEvents.AddRange(Bicycle_Speed_1(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                            listEvents.AddRange(Bicycle_Speed_2(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                            listEvents.AddRange(Bicycle_Speed_3(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                        }
                    }
                }
                // This fallback runs only in the speed branch when no category query ran. A null
                // bound counts as not equal to "", so the mixed null/"" case also reaches
                // GetSpeedRange, with 0..1000.
                if (!eventFound)
                {
                    // Example: no flags at all, with Lower "10" and Upper "". GetSpeedRange runs
                    // with 10..1000 for each camera, and the result is a list, not null.
                    if (filter.LowerSpeedValue != "" || filter.UpperSpeedValue != "")
                    {
                        // Setting the flag here means a speed-only search with no matches returns
                        // an empty list rather than null.
                        eventFound = true;
                        foreach (Guid selectedCamera in selectedCameras)
                        {
                            // Example: with range 10..1000, a row whose slots are 40, 5 and 60 is
                            // left out, because slot 2 is below 10.
                            listEvents.AddRange(GetSpeedRange(selectedCamera, startDateTime, endDateTime, lowerSpeed, upperSpeed));
                        }
                    }
                }
            }

            // Null, rather than an empty list, means no filter flag was set at all. When flags are
            // set but nothing matches, the result is an empty list, so callers must handle both
            // cases.
            if (!eventFound)
            {
                return null;
            }
            // The static Mapper converts the whole list in one call.
            return Mapper.Map<IList<OnvifObjectDBModel>, IList<IxdalinCameraEvents>>(listEvents);
        }
        /// <summary>
        /// A tag-only query with no speed parameters, so motion alarm rows are the same whether or
        /// not speed text was given.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetMotionAlarm(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime)
        {
            // All predicates are ANDed, so a row must satisfy camera, both time bounds, the tag
            // and any speed bounds. The time bounds are inclusive at both ends.
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            // The selected camera Guid is compared for equality with CameraName. Every helper in
            // this class starts with this predicate and the same two time bounds.
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            // Example: with start 08:00 and end 09:00, events stamped exactly 08:00 and exactly
            // 09:00 are both included.
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            // The prefix pattern matches tags that start with MotionAlarm. The category helpers
            // use %...% and match the word anywhere in the tag.
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "MotionAlarm%"));
            // The handler runs the whole group as one query, and the caller's AddRange enumerates
            // the returned sequence.
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Slot-1 part of the Bike selection in the speed branch. Bike_Speed_2 and Bike_Speed_3
        /// repeat it on the other two slots, and the caller concatenates all three.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> Bike_Speed_1(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            // The "%Bike%" pattern does not match tags containing "Bicycle", so bike and bicycle
            // results stay separate.
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Bike%"));
            // A negative bound skips its predicate. For example, Lower "-5" leaves only the upper
            // bound. The defaults are never negative, so both bounds apply unless the parsed text
            // is negative.
            if (lowerSpeed >= 0)
            {
                // Example: with range 20..60, a VehicleSpeed1 of 35 passes both bounds. A
                // VehicleSpeed1 of 65 fails the upper bound, so this query leaves the row out,
                // though another slot's query may still return it.
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Bicycle slot-1 query: the four base predicates plus bounds on VehicleSpeed1.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> Bicycle_Speed_1(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Bicycle%"));
            if (lowerSpeed >= 0)
            {
                // Example: empty lower text gives a bound of 0, and a VehicleSpeed1 of 0 passes
                // because Ge is inclusive.
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Bicycle slot-2 query. It matches slot 1 except that both bounds test VehicleSpeed2.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> Bicycle_Speed_2(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Bicycle%"));
            if (lowerSpeed >= 0)
            {
                // Example: with range 10..15, a VehicleSpeed2 of 15 passes because Le includes the
                // bound.
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Bicycle slot-3 query, with both bounds on VehicleSpeed3.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> Bicycle_Speed_3(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Bicycle%"));
            if (lowerSpeed >= 0)
            {
                // With the default bounds 0..1000, a bicycle row whose slot 3 is above 1000 is
                // left out of this query.
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Bike slot-2 query, with VehicleSpeed2 bounds on %Bike% rows.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> Bike_Speed_2(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Bike%"));
            if (lowerSpeed >= 0)
            {
                // Example: Lower null with Upper "" reaches the speed branch with both defaults,
                // so this keeps Bike rows whose VehicleSpeed2 lies between 0 and 1000.
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Bike slot-3 query, with VehicleSpeed3 bounds.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> Bike_Speed_3(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Bike%"));
            if (lowerSpeed >= 0)
            {
                // SQL comparisons with NULL are not true, so a row whose VehicleSpeed3 is NULL
                // fails this query even though its other slots may still match theirs.
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Bus slot-1 query on the %Bus% tag, used when Bus is ticked in the speed branch.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> Bus_Speed_1(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Bus%"));
            if (lowerSpeed >= 0)
            {
                // Example: Lower "" with Upper "50" gives 0..50. A bus with a VehicleSpeed1 of 50
                // passes, and one with 51 fails.
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Bus slot-2 query, with bounds on VehicleSpeed2.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> Bus_Speed_2(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Bus%"));
            if (lowerSpeed >= 0)
            {
                // A bus whose slots 1 and 2 are both in range is returned by this query and by
                // Bus_Speed_1, so it appears twice in the caller's list.
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Bus slot-3 query, with bounds on VehicleSpeed3.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> Bus_Speed_3(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Bus%"));
            if (lowerSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Tag-only %Person% query for the no-speed branch. No speed field is read, so a person row
        /// with any HumanSpeed is returned.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetHuman(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Person%"));
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// %Person% query bounded on HumanSpeed. It serves the Human flag and also the all-six case
        /// in the speed branch.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetHumanWithSpeed(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Person%"));
            if (lowerSpeed >= 0)
            {
                // Example: with range 0..5, a HumanSpeed of 3 passes and 6 fails. The row's
                // vehicle slots are ignored.
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.HumanSpeed, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.HumanSpeed, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Tag-only %Face% query. It runs from the no-speed branch only when the six object
        /// categories are not all ticked.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetFace(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Face%"));
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Filters by camera and time only, so every event type in the range is returned.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetAllFromDB(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime)
        {
            // No CustomTag predicate is added, so rows whose tag matches none of the patterns used
            // elsewhere are returned as well.
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        private IEnumerable<OnvifObjectDBModel> GetAllFromDBWithSpeed(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));


            if (lowerSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.HumanSpeed, Operator.Ge, lowerSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Ge, lowerSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Ge, lowerSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.HumanSpeed, Operator.Le, upperSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Le, upperSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Le, upperSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Face query bounded on HumanSpeed, the field the Human query also uses.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetFaceWithSpeed(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Face%"));
            if (lowerSpeed >= 0)
            {
                // Example: with range 1..1000, a face row whose HumanSpeed is 0 is excluded.
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.HumanSpeed, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.HumanSpeed, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Tag-only %Bus% query for the Bus flag in the no-speed branch.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetBus(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Bus%"));
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        private IEnumerable<OnvifObjectDBModel> GetBusWithSpeed(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Bus%"));
            if (lowerSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Ge, lowerSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Ge, lowerSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Le, upperSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Le, upperSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Tag-only %Car% query for the Car flag in the no-speed branch.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetCar(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Car%"));
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Car slot-1 query, with VehicleSpeed1 bounds on %Car% rows.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> Car_Speed_1(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Car%"));
            if (lowerSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Car slot-2 query, with VehicleSpeed2 bounds.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> Car_Speed_2(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Car%"));
            if (lowerSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Car slot-3 query, with VehicleSpeed3 bounds.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> Car_Speed_3(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Car%"));
            if (lowerSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Car query in which every one of the three slots must be in range. Example: slots 30, 70
        /// and 0 with range 20..60 fail here, because 70 exceeds 60 and 0 is below 20, while
        /// Car_Speed_1 returns the same row.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetCarWithSpeed(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Car%"));
            if (lowerSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Ge, lowerSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Ge, lowerSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Le, upperSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Le, upperSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Tag-only %Bike% query for the Bike flag in the no-speed branch.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetBike(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Bike%"));
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// All-slot Bike query. A row with 25 in every slot and range 20..30 appears once here,
        /// where the three per-slot queries would give it three times.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetBikeWithSpeed(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Bike%"));
            if (lowerSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Ge, lowerSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Ge, lowerSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Le, upperSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Le, upperSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Tag-only %Bicycle% query for the Bicycle flag in the no-speed branch.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetBicycle(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Bicycle%"));
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// All-slot Bicycle query. One slot out of range, such as a VehicleSpeed2 of 1001 with the
        /// default upper bound of 1000, excludes the row.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetBicycleWithSpeed(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Bicycle%"));
            if (lowerSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Ge, lowerSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Ge, lowerSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Le, upperSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Le, upperSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        private IEnumerable<OnvifObjectDBModel> GetSpeed(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int speed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }

        /// <summary>
        /// All three vehicle speed slots must lie inside the range, because the group is ANDed.
        /// Human speed is not checked here.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetSpeedRange(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            // No tag predicate is added, so rows of any tag, including person, motion and crossing
            // rows, are returned only if all three vehicle slots are in range.
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));

            if (lowerSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Ge, lowerSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Ge, lowerSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Le, upperSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Le, upperSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Runs for the Vehicle flag in the no-speed branch and returns Truck-tagged rows whatever
        /// their speed slots hold.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetVehicle(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            // Vehicle events are identified by the Truck tag.
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Truck%"));
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Slot-1 query with no tag predicate, called from the all-six speed case. Any row whose
        /// VehicleSpeed1 is in range is returned.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetVehicleSpeedOne(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            if (lowerSpeed >= 0)
            {
                // Example: with range 0..1000, a Person row whose VehicleSpeed1 is 0 also comes
                // back from this query.
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Untagged slot-2 query, the VehicleSpeed2 counterpart of GetVehicleSpeedOne.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetVehicleSpeedTwo(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            if (lowerSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Untagged slot-3 query on VehicleSpeed3. It completes the three slot queries of the
        /// all-six speed case.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetVehicleSpeedThree(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            if (lowerSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Truck slot-1 query, used for the Vehicle flag in the speed branch.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> Truck_Speed_1(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Truck%"));
            if (lowerSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Truck slot-2 query, with VehicleSpeed2 bounds.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> Truck_Speed_2(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Truck%"));
            if (lowerSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Truck slot-3 query, with VehicleSpeed3 bounds.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> Truck_Speed_3(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Truck%"));
            if (lowerSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// All-slot Truck query. Slots 10, 20 and 30 with range 15..40 fail here because slot 1 is
        /// below 15, while Truck_Speed_2 and Truck_Speed_3 each return the row.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetVehicleWithSpeed(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime, int lowerSpeed, int upperSpeed)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "%Truck%"));
            if (lowerSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Ge, lowerSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Ge, lowerSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Ge, lowerSpeed));
            }
            if (upperSpeed >= 0)
            {
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed1, Operator.Le, upperSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed2, Operator.Le, upperSpeed));
                predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.VehicleSpeed3, Operator.Le, upperSpeed));
            }
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Prefix query for the crossing-line flag. Its rows come after object and motion rows in
        /// the caller's list.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetCrossingLine(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            // The prefix pattern matches tags starting with CrossingLine.
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "CrossingLine%"));
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
        /// <summary>
        /// Prefix query for IsCheckedObject. Its rows are the first ones appended in
        /// GetAllEventsWithFilters.
        /// </summary>
        private IEnumerable<OnvifObjectDBModel> GetObjectEvent(Guid selectedCamera, DateTime startDateTime, DateTime endDateTime)
        {
            var predicateGroup = new PredicateGroup
            {
                Operator = GroupOperator.And,
                Predicates = new List<IPredicate>()
            };
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CameraName, Operator.Eq, selectedCamera));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Ge, startDateTime));
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.EventTime, Operator.Le, endDateTime));
            // The prefix pattern matches tags starting with ObjectInField.
            predicateGroup.Predicates.Add(Predicates.Field<OnvifObjectDBModel>(f => f.CustomTag, Operator.Like, "ObjectInField%"));
            return m_objectDBHandler.GetListWithPredicate(predicateGroup);
        }
    }
}

/*
 * Supplies the field-name strings used when reading and writing Firestore documents, so every
 * access to a given field goes through one named constant instead of a repeated literal. A few
 * keys shared across documents sit directly on the outer static class. Each nested struct gathers
 * the keys for one kind of document and repeats common ones such as created_at, so a caller can
 * take all keys from one group. Nothing here holds state or runs code: every member is a
 * compile-time string constant, and the string, not the C# name, is what addresses a field.
 */
using System;

namespace Aid.AgriBusConnect
{
    public static class FirestoreDocumentKeys
    {
        /// <summary>
        /// Version tags kept beside the keys; neither string matches any field key defined in the
        /// nested groups, so they are not interchangeable with them.
        /// </summary>
        public const string V1 = "v1";
        public const string V2 = "v2";

        //共通
        public const string CreatedAt = "created_at";
        /// <summary>
        /// The outer keys carry the same strings as several nested ones: Name is "name" both here
        /// and in GeoItemsFieldProps, so a field written with one can be read with the other.
        /// Because these are const, their values are copied into each calling assembly at compile
        /// time, so changing a string here only takes effect in code that is rebuilt.
        /// </summary>
        public const string UserName = "username";
        public const string Name = "name";
        public const string Area = "area";
        public const string Length = "length";
        public const string Caption = "caption";

        /// <summary>
        /// Both reference keys end in _ref. GeoReference has the same geo_ref string as the
        /// GeoReference constants inside the props groups, while PropsReference has no nested
        /// counterpart.
        /// </summary>
        public const string GeoReference = "geo_ref";
        public const string PropsReference = "props_ref";

        /// <summary>
        /// Each nested struct only groups constants: const members are implicitly static, so no
        /// instance is needed and callers write FirestoreDocumentKeys.GeoItemsFieldGeo.Lat and
        /// similar. This group and GeoItemsFieldProps form a pair for one kind of item, the geo
        /// side holding point keys and the props side holding names, measures and a geo_ref key.
        /// </summary>
        public struct GeoItemsFieldGeo
        {
            /// <summary>
            /// SessionId uses the same session_id string in every group that defines it, so code
            /// filtering or matching on it can use any group's constant.
            /// </summary>
            public const string SessionId = "session_id";
            public const string GeoPoints = "geo_points";
            /// <summary>
            /// Geographic coordinates use lat and lon here, while the props groups name their
            /// coordinates x and y; only z is common to both schemes.
            /// </summary>
            public const string Lat = "lat";
            public const string Lon = "lon";
            public const string Z = "z";

            /// <summary>
            /// Each group repeats created_at, which the outer class also defines, and adds
            /// updated_at, which the outer class lacks, so the group is complete on its own.
            /// </summary>
            public const string CreatedAt = "created_at";
            public const string UpdatedAt = "updated_at";
        }

        public struct GeoItemsFieldProps
        {
            public const string SessionId = "session_id";
            public const string Name = "name";
            public const string Caption = "caption";
            /// <summary>
            /// Area and Length here match the outer Area and Length strings, so these measures
            /// share a field name with any document written through the outer keys.
            /// </summary>
            public const string Area = "area";
            public const string Length = "length";
            public const string OldGeoInfoKey = "old_geo_info_key";
            public const string GeoReference = "geo_ref";
            /// <summary>
            /// ShapeMaxUtmPoint and ShapeMinUtmPoint sit with X, Y, Z and UtmZone. The same six
            /// strings recur unchanged in GeoItemsRefLineProps and GeoItemsTaskRecordProps, so all
            /// three props kinds share this part of their layout.
            /// </summary>
            public const string ShapeMaxUtmPoint = "shape_max_utm_point";
            public const string ShapeMinUtmPoint = "shape_min_utm_point";
            public const string X = "x";
            public const string Y = "y";
            public const string Z = "z";
            public const string UtmZone = "utm_zone";

			public const string CreatedAt = "created_at";
			public const string UpdatedAt = "updated_at";
			/// <summary>
			/// Among the GeoItems groups, should_sync is defined only for the props and task group
			/// documents; the geo groups have no such key.
			/// </summary>
			public const string ShouldSync = "should_sync";
		}

        /// <summary>
        /// Unlike GeoItemsFieldGeo, this group defines no lat, lon or z keys, only session_id,
        /// geo_points and the two timestamps.
        /// </summary>
        public struct GeoItemsRefLineGeo
        {
            public const string SessionId = "session_id";
            public const string GeoPoints = "geo_points";

            public const string CreatedAt = "created_at";
            public const string UpdatedAt = "updated_at";
        }

        /// <summary>
        /// The largest GeoItems props group. Beyond the shared name, caption, shape and timestamp
        /// keys, it holds guidance and trim values, start and end indexes, two reference keys and
        /// side offsets.
        /// </summary>
        public struct GeoItemsRefLineProps
        {
            public const string SessionId = "session_id";
            public const string Name = "name";
            public const string Caption = "caption";
            public const string ShapeMaxUtmPoint = "shape_max_utm_point";
            public const string ShapeMinUtmPoint = "shape_min_utm_point";
            public const string X = "x";
            public const string Y = "y";
            public const string Z = "z";
            public const string UtmZone = "utm_zone";
            public const string Length = "length";
            /// <summary>
            /// GuidanceInterval has the same guidance_interval string as
            /// NaviImplementSettings.GuidanceInterval.
            /// </summary>
            public const string GuidanceInterval = "guidance_interval";
            public const string RefLineType = "ref_line_type";
            public const string RefDirection = "ref_direction";
            public const string RefDirectionTrim = "ref_direction_trim";
            /// <summary>
            /// The trim point is stored as three separate fields, ref_point_trim_x, _y and _z,
            /// rather than under the shared x, y and z keys.
            /// </summary>
            public const string RefPointTrimX = "ref_point_trim_x";
            public const string RefPointTrimY = "ref_point_trim_y";
            public const string RefPointTrimZ = "ref_point_trim_z";
            public const string RefLineStartIndex = "ref_line_start_index";
            public const string RefLineEndIndex = "ref_line_end_index";
            public const string OldGeoInfoKey = "old_geo_info_key";
            public const string GeoReference = "geo_ref";
            /// <summary>
            /// FieldItemPropsRef uses the field_item_props_ref string that GeoItemsTaskRecordProps
            /// also defines, so both kinds can be matched on the same field name.
            /// </summary>
            public const string FieldItemPropsRef = "field_item_props_ref";
            /// <summary>
            /// [Obsolete] without a message makes each use of these five constants raise a compiler
            /// warning rather than an error. The constants keep their strings and still compile.
            /// </summary>
            [Obsolete]
            public const string SightPointOffsetX = "sight_point_offset_x";
            [Obsolete]
            public const string SightPointOffsetY = "sight_point_offset_y";
            [Obsolete]
            public const string SightPointOffsetZ = "sight_point_offset_z";
            [Obsolete]
            public const string ImplementLeftWorkWidth = "implement_left_work_width";
            [Obsolete]
            public const string ImplementRightWorkWidth = "implement_right_work_width";

            public const string MinSideOffset = "min_side_offset";
            public const string MaxSideOffset = "max_side_offset";

            public const string CreatedAt = "created_at";
            public const string UpdatedAt = "updated_at";
            public const string ShouldSync = "should_sync";
		}
		/// <summary>
		/// The task group document has no name or caption keys. It holds a session id, a
		/// props_document_refs key, a start time, and sync and timestamp keys.
		/// </summary>
		public struct GeoItemsTaskGroup
		{
			public const string SessionId = "session_id";
			public const string PropsDocumentRefs = "props_document_refs";
			/// <summary>
			/// StartDatetime here is started_at, the same string as
			/// GeoItemsTaskRecordProps.StartDatetime. GeoItemsTaskRecordGeo.StartDatetime is
			/// start_datetime instead, so a constant with the same C# name can address a different
			/// field depending on its group.
			/// </summary>
			public const string StartDatetime = "started_at";

			public const string CreatedAt = "created_at";
			public const string UpdatedAt = "updated_at";
			public const string ShouldSync = "should_sync";
		}

		/// <summary>
		/// Keys for the geo side of a task record. Per-sample values such as heading, speed,
		/// guidance errors and GNSS status sit beside geo_points, a start and end time, and a
		/// next_geo_ref key, which is a different string from the geo_ref key of the props groups.
		/// </summary>
		public struct GeoItemsTaskRecordGeo
        {
            public const string SessionId = "session_id";
            public const string IsWorking = "is_working";
            public const string Heading = "heading";
            public const string WorkWidth = "work_width";
            public const string Height = "height";
            public const string Speed = "speed";
            public const string Slant = "slant";
            public const string GuidanceError = "guidance_error";
            public const string GuidanceHeadingError = "guidance_heading_error";
            public const string GnssStatus = "gnss_status";
            public const string GnssNumOfSats = "gnss_num_of_sats";
            public const string Index = "index";

            public const string GeoPoints = "geo_points";
            /// <summary>
            /// start_datetime and end_datetime differ from the started_at and ended_at strings used
            /// by GeoItemsTaskRecordProps for the same C# names, so the constant must come from the
            /// struct matching the document being accessed.
            /// </summary>
            public const string StartDatetime = "start_datetime";
            public const string EndDatetime = "end_datetime";
            public const string NextGeoReference = "next_geo_ref";

            public const string Lat = "lat";
            public const string Lon = "lon";
            public const string Z = "z";

            public const string CreatedAt = "created_at";
            public const string UpdatedAt = "updated_at";
        }

        /// <summary>
        /// Keys for the props side of a task record, carrying totals, section-control settings, and
        /// the shared shape and reference keys.
        /// </summary>
        public struct GeoItemsTaskRecordProps
        {
            public const string SessionId = "session_id";
            public const string Name = "name";
            public const string Caption = "caption";
            public const string StartDatetime = "started_at";
            public const string EndDatetime = "ended_at";
            public const string GnssSource = "gnss_source";
            public const string Distance = "distance";
            public const string AvgSpeed = "avg_speed";

            /// <summary>
            /// Measures tracked at both ends of a record are stored as two separate fields with
            /// _on_started and _on_ended suffixes, such as work_width_on_started and
            /// work_width_on_ended.
            /// </summary>
            public const string WorkWidthOnStarted = "work_width_on_started";
            public const string WorkWidthOnEnded = "work_width_on_ended";

            /// <summary>
            /// Worked area has a plain field plus a started and ended pair, three keys in all, and
            /// overlapped area below follows the same pattern.
            /// </summary>
            public const string WorkedArea = "worked_area";
            public const string WorkedAreaOnStarted = "worked_area_on_started";
            public const string WorkedAreaOnEnded = "worked_area_on_ended";

            public const string DistanceOnStarted = "distance_on_started";
            public const string DistanceOnEnded = "distance_on_ended";

            public const string Complete = "complete";
            public const string OperationType = "operation_type";
            public const string FieldItemPropsRef = "field_item_props_ref";
            public const string GeoReference = "geo_ref";

            public const string ShapeMaxUtmPoint = "shape_max_utm_point";
            public const string ShapeMinUtmPoint = "shape_min_utm_point";
            public const string X = "x";
            public const string Y = "y";
            public const string Z = "z";
            public const string UtmZone = "utm_zone";
            public const string OldGeoInfoKey = "old_geo_info_key";

            public const string OverlappedArea = "overlapped_area";
            public const string OverlappedAreaOnStarted = "overlapped_area_on_started";
            public const string OverlappedAreaOnEnded = "overlapped_area_on_ended";
            /// <summary>
            /// Out-of-field area has only the started and ended pair, with no plain
            /// out_of_field_area key.
            /// </summary>
            public const string OutOfFieldAreaOnStarted = "out_of_field_area_on_started";
            public const string OutOfFieldAreaOnEnded = "out_of_field_area_on_ended";

            public const string ImplementOffset = "implement_offset";

            /// <summary>
            /// These three section keys use the same strings as their counterparts in
            /// NaviImplementSettings.
            /// </summary>
            public const string UseSectionControl = "use_section_control";
            public const string NumOfSections = "num_of_sections";
            public const string SectionWidthList = "section_width_list";

            public const string CreatedAt = "created_at";
            public const string UpdatedAt = "updated_at";
            public const string ShouldSync = "should_sync";
		}

		/// <summary>
		/// Keys for an auto steer settings document. The strings cannot be derived from the C#
		/// names by case conversion alone, so always use the constant: FrontPtoControlEnabled, for
		/// example, maps to front_p_to_control_enabled.
		/// </summary>
		public struct NaviAutoSteerSettings
        {
            public const string SessionId = "session_id";
            public const string Name = "name";
            public const string Caption = "caption";
            public const string AutoDriveModuleVersion = "auto_drive_module_version";
            public const string AutoDriveType = "auto_drive_type";
            public const string ControlType = "control_type";
            /// <summary>
            /// WheelBase is wheel_base, the same string as NaviVehicleSettings.WheelBase.
            /// </summary>
            public const string WheelBase = "wheel_base";
            public const string SightPointOffset = "sight_point_offset";
            public const string MaxSteeringAngleOnWorking = "max_steering_angle_on_working";
            public const string ParamPGainHigh = "param_p_gain_high";
            public const string ParamPGain = "param_p_gain";
            public const string ParamIGain = "param_i_gain";
            public const string ParamIGainHigh = "param_i_gain_high";
            public const string ParamDGain = "param_d_gain";
            public const string ForecastingTime = "forecasting_time";
            public const string DeadZone = "dead_zone";
            public const string CenterOffset = "center_offset";
            public const string KeyaOverrideThreshold = "keya_override_threshold";
            public const string HxgnOverrideThreshold = "hxgn_override_threshold";
            public const string HxgnMotorGain = "hxgn_motor_gain";
            public const string VariableRateParams = "variable_rate_params";
            public const string TurningRadius = "turning_radius";
            public const string TurningSkipPath = "turning_skip_path";
            public const string TurningGain = "turning_gain";
            public const string SafetySensorEnabled = "safety_sensor_enabled";
            public const string VehicleSpeedControlEnabled = "vehicle_speed_control_enabled";
            public const string FrontHitchControlEnabled = "front_hitch_control_enabled";
            public const string RearHitchControlEnabled = "rear_hitch_control_enabled";
            public const string FrontPtoControlEnabled = "front_p_to_control_enabled";
            public const string RearPtoControlEnabled = "rear_p_to_control_enabled";
            public const string VehicleSpeedOnWorking = "vehicle_speed_on_working";
            public const string VehicleSpeedOnMoving = "vehicle_speed_on_moving";
            public const string VehicleSpeedRatioOnTurning = "vehicle_speed_ratio_on_turning";
            public const string VehicleSpeedRatioOnBackward = "vehicle_speed_ratio_on_backward";
            public const string FrontHitchPosOnWorking = "front_hitch_pos_on_worknig";
            public const string FrontHitchPosOnMoving = "front_hitch_pos_on_moving";
            public const string RearHitchPosOnWorking = "rear_hitch_pos_on_working";
            public const string RearHitchPosOnMoving = "rear_hitch_pos_on_moving";
            /// <summary>
            /// PTO commands form a grid: front and rear, each on working and on moving, each with
            /// engagement, mode and eco mode, giving 2 × 2 × 3 = 12 keys.
            /// </summary>
            public const string FrontPtoEngagementCommandOnWorking = "front_p_to_engagement_command_on_working";
            public const string FrontPtoModeCommandOnWorking = "front_p_to_mode_command_on_working";
            public const string FrontPtoEcoModeCommandOnWorking = "front_p_to_eco_mode_command_on_working";
            public const string FrontPtoEngagementCommandOnMoving = "front_p_to_engagement_command_on_moving";
            public const string FrontPtoModeCommandOnMoving = "front_p_to_mode_command_on_moving";
            public const string FrontPtoEcoModeCommandOnMoving = "front_p_to_eco_mode_command_on_moving";
            public const string RearPtoEngagementCommandOnWorking = "rear_p_to_engagement_command_on_working";
            public const string RearPtoModeCommandOnWorking = "rear_p_to_mode_command_on_working";
            public const string RearPtoEcoModeCommandOnWorking = "rear_p_to_eco_mode_command_on_working";
            public const string RearPtoEngagementCommandOnMoving = "rear_p_to_engagement_command_on_moving";
            public const string RearPtoModeCommandOnMoving = "rear_p_to_mode_command_on_moving";
            public const string RearPtoEcoModeCommandOnMoving = "rear_p_to_eco_mode_command_on_moving";
            public const string CenterAutoSetAtStarted = "center_auto_set_at_started";
            public const string CenterAutoAdjustment = "center_auto_adjustment";
            public const string MaxSteeringAngleAutoAdjustment = "max_steering_angle_auto_adjustment";
            public const string RefPointType = "ref_point_type";
            public const string SteeringSystem = "steering_system";
            public const string SteerGyroRatio = "steer_gyro_ratio";

            /// <summary>
            /// Like NaviBasicSettings, this group has both timestamps, whereas
            /// NaviCurrentSelectionSettings has only updated_at.
            /// </summary>
            public const string CreatedAt = "created_at";
            public const string UpdatedAt = "updated_at";
        }

        /// <summary>
        /// Basic settings are keyed by device_id rather than session_id and define no name or
        /// caption keys.
        /// </summary>
        public struct NaviBasicSettings
        {
            public const string DeviceId = "device_id";
            public const string Unit = "unit";
            public const string HeadsetHookButtonUsage = "headset_hook_buttom_usage";
            public const string AgriBusNowEnabled = "agri_bus_now_enabled";
            public const string DefaultRefLineType = "default_ref_line_type";
            public const string GuidanceLineColorStyle = "guidance_line_color_style";
            public const string GeodeticSystem = "geodetic_system";
            public const string DefaultFillAtStartWork = "default_fill_at_start_work";
            public const string AutoOnOffFill = "auto_onoff_fill";
            public const string AutoMergeTaskRecordAtComeBackField = "auto_merge_task_record_at_comeback_field";
            public const string TranslucentPastWorkTrack = "translucent_past_work_track";
            public const string VehicleSymbolZoomRatio = "vehicle_symbol_zoom_ratio";
            public const string VehicleSymbolAlphaRatio = "vehicle_symbol_alpha_ratio";
            public const string SpecificPointZoomRatio = "specific_point_zoom_ratio";
            public const string SpecificPointAlphaRatio = "specific_point_alpha_ratio";
            public const string IsEnabledToSuggestOptimalRefLine = "is_enabled_to_suggest_optimal_refline";
            public const string ShowMapAlpha = "show_map_alpha";
            public const string LightBarSetting = "lightbar_setting";
            public const string VolumeEnabled = "volume_enabled";
            public const string CameraDirectionSetting = "camera_direction_setting";
            public const string StraightAheadMarkerType = "straight_ahead_marker_type";
            public const string AutoDriveEnabled = "auto_drive_enabled";
            public const string HiddenPastWorkTrack = "hidden_past_work_track";
            /// <summary>
            /// AndroidGameViewUpdateHighRate stores under android_gameview_update_high, so
            /// searching the strings for the full C# name finds nothing.
            /// </summary>
            public const string AndroidGameViewUpdateHighRate = "android_gameview_update_high";
            public const string AllowFullScreen = "allow_full_screen";

            public const string CreatedAt = "created_at";
            public const string UpdatedAt = "updated_at";
        }

        /// <summary>
        /// Holds one reference key per setting kind, seven in all, plus app version, device model
        /// and OS version keys. Unlike most groups, it defines updated_at but no created_at.
        /// </summary>
        public struct NaviCurrentSelectionSettings
        {
            public const string DeviceId = "device_id";
            public const string BasicSettingRef = "basic_setting_ref";
            public const string AutoSteerSettingRef = "auto_steer_setting_ref";
            public const string GnssSettingRef = "gnss_setting_ref";
            public const string GnssCorrectionSettingRef = "gnss_correction_setting_ref";
            public const string ImplementSettingRef = "implement_setting_ref";
            public const string ImuSettingRef = "imu_setting_ref";
            public const string VehicleSettingRef = "vehicle_setting_ref";

            public const string VersionCode = "version_code";
            public const string DeviceModel = "device_model";
            public const string OSVersion = "os_version";

            public const string UpdatedAt = "updated_at";
        }

        public struct NaviGnssCorrectionSettings
        {
            public const string SessionId = "session_id";
            public const string Name = "name";
            public const string Caption = "caption";
            public const string DataSource = "data_source";
            public const string Host = "host";
            public const string Path = "path";
            /// <summary>
            /// UserName here is user_name, not the username string of the outer UserName and
            /// SessionIdPool.Username, so these constants address different fields.
            /// </summary>
            public const string UserName = "user_name";
            public const string Port = "port";
            public const string SendGga = "send_gga";
            public const string EGCast = "eg_cast";
            public const string SharedMountPoint = "shared_mount_point";
            public const string UseSharedMountPoint = "use_shared_mount_point";
            public const string OldGroupKey = "old_group_key";
            public const string HokurenUserName = "hokuren_user_name";
            public const string HokurenPort = "hokuren_port";
            public const string HokurenPassword = "hokuren_password";
            public const string NtripPasswordKey = "ntrip_password_key";
            public const string NtripPassword = "ntrip_password";

            public const string CreatedAt = "created_at";
            public const string UpdatedAt = "updated_at";
        }

        public struct NaviGnssSettings
        {
            public const string SessionId = "session_id";
            public const string Name = "name";
            public const string Caption = "caption";
            public const string UsbSerialBaudrate = "usb_serial_baudrate";
            public const string BluetoothDeviceAddress = "bluetooth_device_address";
            public const string TcpHost = "tcp_host";
            public const string TcpPortNum = "tcp_port_num";
            /// <summary>
            /// GnssSource is gnss_source, the same string used by
            /// GeoItemsTaskRecordProps.GnssSource.
            /// </summary>
            public const string GnssSource = "gnss_source";
            public const string SingleAntennaHeadingLowPassFilterRatio = "single_antenna_heading_low_pass_filter_ratio";
            /// <summary>
            /// old_group_key appears in exactly three groups, NaviGnssCorrectionSettings,
            /// NaviGnssSettings and NaviImuSettings, the same three whose ids NaviSettingGroups
            /// lists.
            /// </summary>
            public const string OldGroupKey = "old_group_key";

            public const string CreatedAt = "created_at";
            public const string UpdatedAt = "updated_at";
        }

        /// <summary>
        /// Implement settings hold work width, timing, section and overlap keys, the implement
        /// center as three separate coordinate fields, and NMEA output options.
        /// </summary>
        public struct NaviImplementSettings
        {
            public const string SessionId = "session_id";
            public const string Name = "name";
            public const string Caption = "caption";
            public const string ImplementType = "implement_type";
            public const string GuidanceInterval = "guidance_interval";
            public const string WorkWidth = "work_width";
            public const string ControlOnDelayTime = "control_on_delay_time";
            public const string ControlOffDelayTime = "control_off_delay_time";
            public const string UseSectionControl = "use_section_control";
            public const string NumOfSections = "num_of_sections";
            public const string ShowOverlappedSections = "show_overlapped_sections";
            public const string OverlapThresholdOfSectionOn = "overlap_threshold_of_section_on";
            public const string SectionWidthList = "section_width_list";
            public const string ImplementCenterPositionX = "implement_center_position_x";
            public const string ImplementCenterPositionY = "implement_center_position_y";
            public const string ImplementCenterPositionZ = "implement_center_position_z";
            /// <summary>
            /// NMEA output has a general enabled key, a baud rate and a message rate, then one
            /// enable key per sentence type, six in all: GGA, VTG, GSA, GST, RMC and ZDA.
            /// </summary>
            public const string NmeaOutputEnabled = "nmea_output_enabled";
            public const string NmeaOutputBaudrate = "nmea_output_baudrate";
            public const string NmeaOutputMessageRate = "nmea_output_message_rate";
            public const string NmeaOutputTypeGgaEnabled = "nmea_output_type_gga_enabled";
            public const string NmeaOutputTypeVtgEnabled = "nmea_output_type_vtg_enabled";
            public const string NmeaOutputTypeGsaEnabled = "nmea_output_type_gsa_enabled";
            public const string NmeaOutputTypeGstEnabled = "nmea_output_type_gst_enabled";
            public const string NmeaOutputTypeRmcEnabled = "nmea_output_type_rmc_enabled";
            public const string NmeaOutputTypeZdaEnabled = "nmea_output_type_zda_enabled";

            public const string CreatedAt = "created_at";
            public const string UpdatedAt = "updated_at";
        }

        /// <summary>
        /// IMU settings store mounting attitude and gyro drift as separate suffixed x, y and z
        /// fields rather than the shared x, y and z keys of the props groups.
        /// </summary>
        public struct NaviImuSettings
        {
            public const string SessionId = "session_id";
            public const string Name = "name";
            public const string Caption = "caption";
            public const string ImuSource = "imu_source";
            public const string MountingFace = "mounting_face";
            public const string DeviceFace = "device_face";
            public const string AccelLowPassFilterRatio = "accel_low_pass_filter_ratio";
            public const string AccelCompressionFilterRatio = "accel_compression_filter_ratio";
            public const string GyroLowPassFilterRatio = "gyro_low_pass_filter_ratio";
            public const string PositionInterpolate = "position_interpolate";
            public const string MountingAttitudeX = "mounting_attitude_x";
            public const string MountingAttitudeY = "mounting_attitude_y";
            public const string MountingAttitudeZ = "mounting_attitude_z";
            public const string GyroDriftX = "gyro_drift_x";
            public const string GyroDriftY = "gyro_drift_y";
            public const string GyroDriftZ = "gyro_drift_z";
            public const string OldGroupKey = "old_group_key";

            public const string CreatedAt = "created_at";
            public const string UpdatedAt = "updated_at";
        }

        /// <summary>
        /// Record items pair each running total with a plain value: total_worked_area with
        /// worked_area, total_distance with distance, and total_overlapped_area with
        /// overlapped_area.
        /// </summary>
        public struct NaviRecordItems
        {
            public const string SessionId = "session_id";
            public const string TotalWorkedArea = "total_worked_area";
            public const string TotalDistance = "total_distance";
            public const string TotalOverlappedArea = "total_overlapped_area";
            public const string WorkedArea = "worked_area";
            public const string Distance = "distance";
            public const string OverlappedArea = "overlapped_area";

            public const string CreatedAt = "created_at";
            public const string UpdatedAt = "updated_at";
        }

        /// <summary>
        /// Vehicle settings store four positions, namely the GNSS antenna, the front and rear hitch
        /// references and the trailer towing point, each as three suffixed fields, twelve keys in
        /// all.
        /// </summary>
        public struct NaviVehicleSettings
        {
            public const string SessionId = "session_id";
            public const string Name = "name";
            public const string Caption = "caption";
            public const string FrontHitchEnabled = "front_hitch_enabled";
            public const string RearHitchEnabled = "rear_hitch_enabled";
            public const string TractorTowingEnabled = "tractor_towing_enabled";
            public const string WheelBase = "wheel_base";
            public const string GnssAntennaPositionX = "gnss_antenna_position_x";
            public const string GnssAntennaPositionY = "gnss_antenna_position_y";
            public const string GnssAntennaPositionZ = "gnss_antenna_position_z";
            public const string FrontHitchRefPositionX = "front_hitch_ref_position_x";
            public const string FrontHitchRefPositionY = "front_hitch_ref_position_y";
            public const string FrontHitchRefPositionZ = "front_hitch_ref_position_z";
            public const string RearHitchRefPositionX = "rear_hitch_ref_position_x";
            public const string RearHitchRefPositionY = "rear_hitch_ref_position_y";
            public const string RearHitchRefPositionZ = "rear_hitch_ref_position_z";
            public const string TrailerTowingPositionX = "trailer_towing_position_x";
            public const string TrailerTowingPositionY = "trailer_towing_position_y";
            public const string TrailerTowingPositionZ = "trailer_towing_position_z";
            public const string MultiAntennaGnssHeadingOffset = "multi_antenna_gnss_heading_offset";

            public const string CreatedAt = "created_at";
            public const string UpdatedAt = "updated_at";
        }

        /// <summary>
        /// This group links settings with *_setting_id keys, whereas NaviCurrentSelectionSettings
        /// uses *_ref keys, and it defines no timestamps.
        /// </summary>
        public struct NaviSettingGroups
        {
            public const string SessionId = "session_id";
            public const string GnssCorrectionSettingId = "gnss_correction_setting_id";
            public const string GnssSettingId = "gnss_setting_id";
            public const string ImuSettingId = "imu_setting_id";
        }

        public struct SessionIdExcluded
        {
            /// <summary>
            /// session_ids here is the same string as SessionIdRelations.SessionIds.
            /// </summary>
            public const string SessionIds = "session_ids";
            public const string CreatedAt = "created_at";
            public const string UpdatedAt = "updated_at";
        }
        
        /// <summary>
		/// Documentのキー名に利用される単語リスト
		/// </summary>
		public struct SessionIdPool
        {
            /// <summary>
            /// Username has the same username string as the outer UserName, so a field written with
            /// either is read by both.
            /// </summary>
            public const string Username = "username";
            public const string Uid = "uid";

            public const string UpdatedAt = "updated_at";
            public const string CreatedAt = "created_at";
        }
        
        /// <summary>
        /// Defines both a plural session_ids key and a singular session_id key, plus two distinct
        /// launch keys, last_app_launch and app_launched_at, which address separate fields.
        /// </summary>
        public struct SessionIdRelations
        {
            public const string SessionIds = "session_ids";
            public const string CreatedAt = "created_at";
            public const string UpdatedAt = "updated_at";
            public const string LastAppLaunch = "last_app_launch";

            public const string SessionId = "session_id";
            public const string AppLaunchedAt = "app_launched_at";
			public const string ShouldSync = "should_sync";
		}
    }
}

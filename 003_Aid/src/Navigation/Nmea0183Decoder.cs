/*
 * Decodes NMEA 0183 sentences from GNSS receivers and heading sensors into a shared GnssProperties
 * object, and builds a GGA sentence back from it. DecodeMessage optionally checks the leading
 * dollar sign and checksum. The sentence is then split into tokens and routed by its first token
 * to a per-sentence decoder. Decoders write fields into prop and refresh receive-status objects.
 * RMC consults the GGA, GGK and VTG statuses, so those sentences take precedence over RMC for
 * position, heading and speed. Headings are stored negated, and each decoder returns false when a
 * field it checks fails.
 */
using System;
using Aid;
using Aid.GeoInfo;
using Aid.Utility;

namespace Aid.Navigation
{
    public static class Nmea0183Decoder
    {
        /// <summary>
        /// Headers are compared exactly with the first token, so the GP, GN and GL talker variants
        /// of a sentence are listed separately but share one decoder.
        /// </summary>
        private const string GpggaHeader = "$GPGGA";
        private const string GpvtgHeader = "$GPVTG";
        private const string GprmcHeader = "$GPRMC";
        private const string GpzdaHeader = "$GPZDA";
        private const string GpgsvHeader = "$GPGSV";
        private const string GnggaHeader = "$GNGGA";
        private const string GnvtgHeader = "$GNVTG";
        private const string GnrmcHeader = "$GNRMC";
        private const string GnzdaHeader = "$GNZDA";
        private const string GngsvHeader = "$GNGSV";

        private const string GlggaHeader = "$GLGGA";
        private const string GlvtgHeader = "$GLVTG";
        private const string GlrmcHeader = "$GLRMC";
        private const string GlzdaHeader = "$GLZDA";

        private const string HehdtHeader = "$HEHDT";
        private const string HerotHeader = "$HEROT";
        private const string HchdmHeader = "$HCHDM";
        private const string PsatHeader = "$PSAT";
        private const string PntlHeader = "$PTNL";

        // Others
        private const int DEFAULT_GPSSTATUS     = 2;
        /// <summary>
        /// Fixed values for the GGA sentence built by ToNmeaString; DEFAULLT_NUMOFSAT also serves
        /// as the minimum token count for GGA and RMC sentences.
        /// </summary>
        private const int DEFAULLT_NUMOFSAT     = 10;
        private const float DEFAULLT_DOP        = 1.0f;
        private const float DEFAULLT_AGEOFDGPSDATAREC = 1.0f;
        private const int DEFAULLT_BASESTATIONID = 5555;

        public static bool DecodeMessage(GnssProperties prop, string message, bool validateCheckSum)
        {
            // Null or empty input is rejected before any parsing.
            if (string.IsNullOrEmpty(message))
                return false;
            
            // With validation off, the sentence is decoded as given, even without a leading dollar
            // sign or checksum.
            if (validateCheckSum)
            {
                if (!message.StartsWith("$"))
                    return false;

                if (!NmeaChecksum.IsChecksumValid(message))
                    return false;
            }

            // NMEA 0183
            return DecodeNmea0183Message(prop, message);
        }

        private static bool DecodeNmea0183Message(GnssProperties prop, string message)
        {
            string[] tokenData;
            bool rc = true;

            // Splitting on both comma and asterisk makes the checksum its own last token, so field
            // indices match the comma-separated positions and the checksum is the final element.
            tokenData = message.Split(new char[] { ',', '*' });

            // A header not listed here falls through with rc still true, so unsupported sentences
            // count as handled.
            switch (tokenData[0])
            {
                case GpggaHeader:
                    rc = DecodeGxggaMessage(prop, tokenData);
                    // Each GGA variant also keeps the raw sentence, even when decoding fails.
                    prop.LastGxggaMessage = message;
                    break;

                case GpvtgHeader:
                    rc = DecodeGxvtgMessage(prop, tokenData);
                    break;

                case GprmcHeader:
                    rc = DecodeGxrmcMessage(prop, tokenData);
                    break;

                case GpzdaHeader:
                    rc = DecodeGxzdaMessage(prop, tokenData);
                    break;

                case GpgsvHeader:
                    rc = DecodeGxgsvMessage(prop, tokenData);
                    break;

                case GnggaHeader:
                    rc = DecodeGxggaMessage(prop, tokenData);
                    prop.LastGxggaMessage = message;
                    break;

                case GnvtgHeader:
                    rc = DecodeGxvtgMessage(prop, tokenData);
                    break;

                case GnrmcHeader:
                    rc = DecodeGxrmcMessage(prop, tokenData);
                    break;

                case GnzdaHeader:
                    rc = DecodeGxzdaMessage(prop, tokenData);
                    break;

                case GngsvHeader:
                    rc = DecodeGxgsvMessage(prop, tokenData);
                    break;

                case GlggaHeader:
                    rc = DecodeGxggaMessage(prop, tokenData);
                    prop.LastGxggaMessage = message;
                    break;

                case GlvtgHeader:
                    rc = DecodeGxvtgMessage(prop, tokenData);
                    break;

                case GlrmcHeader:
                    rc = DecodeGxrmcMessage(prop, tokenData);
                    break;

                case GlzdaHeader:
                    rc = DecodeGxzdaMessage(prop, tokenData);
                    break;

                case HehdtHeader:
                    rc = DecodeHehdtMessage(prop, tokenData);
                    break;

                case HerotHeader:
                    rc = DecodeHerotMessage(prop, tokenData);
                    break;

                case HchdmHeader:
                    rc = DecodeHchdmMessage(prop, tokenData);
                    break;

                case PsatHeader:
                    rc = DecodePsatMessage(prop, tokenData);
                    break;

                case PntlHeader:
                    rc = DecodePtnlMessage(prop, tokenData);
                    break;


            }

            tokenData = null;

            return rc;
        }

        /// <summary>
        /// GSV - 可見衛星
        /// NMEA 資料格式：
        /// $GPGSV,1,1,06,10,72,128,38,26,49,148,36,21,48,291,40,31,35,038,40*7D 
        /// 
        /// $GPGSV,3,1,06, 10,72,128,38, 26,49,148,36, 21,48,291,40, 31,35,038,40  *7D
        /// 
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="tokenData"></param>
        /// <returns></returns>
        private static bool DecodeGxgsvMessage(GnssProperties prop, string[] tokenData)
        {
            // The token count must lie in 9..22 inclusive: a header, three count fields, satellite
            // blocks of four fields and the checksum token.
            if (tokenData.Length < 9 || 22 < tokenData.Length)
                return false;

            int messageCount, messageNo;

            //$GPGSV,3,1,11,10,72,128,38,26,49,148,36,21,48,291,40,31,35,038,40*74
            if (!int.TryParse(tokenData[1], out messageCount))
                return false;
            if (!int.TryParse(tokenData[2], out messageNo))
                return false;

            // The first sentence of a GSV group resets the running totals that later sentences of
            // the group add to.
            if (messageNo == 1)
            {
                prop.SignalStrengthAvailableSats = 0;
                prop.SignalStrengthTotal = 0;
            }

            for (int i = 0; i < 4; i++)
            {
                // pos is the fourth field of the i-th satellite block (7, 11, 15, 19), its signal
                // strength. The loop stops once pos would reach the checksum token at Length - 1.
                // The 21 tokens of the sample sentence give strengths 38, 36, 40 and 40.
                int pos = 4 + i * 4 + 3;

                if (tokenData.Length - 2 < pos)
                    break;

                string str = tokenData[pos];
                float strength;

                if (!string.IsNullOrEmpty(str) && float.TryParse(str, out strength))
                {
                    prop.SignalStrengthTotal += strength;
                    prop.SignalStrengthAvailableSats++;
                }
            }

            // The average is set only on the group's last sentence and only when at least one
            // strength parsed; for the single-sentence sample it is 154 / 4 = 38.5. Otherwise the
            // previous average stays.
            if (messageNo == messageCount && 0 < prop.SignalStrengthAvailableSats)
            {
                prop.SignalStrengthAverage = prop.SignalStrengthTotal / prop.SignalStrengthAvailableSats;
            }

            prop.GxgsvMessageRxStatus.Update();
            return true;
        }

        ///
        /// GGA - GPS の固定データ
        /// 
        /// Global Positioning System Fix Data
        /// NMEA TIme        Lat     Nth     Lon     Wth     Qual    SVs     HDOP    Alt     M       Sep M       Age     Diff    StnID * CS
        /// $GPGGA,054922.00,3537.49723,N,13939.10031,E,1,         10,897,   25.1819,         ,M,      35.3,M,         ,         *71<CR><LF>
        /// Qual：(0)位置特定不能

        private static bool DecodeGxggaMessage(GnssProperties prop, string[] tokenData)
        {
            // At least 10 tokens are required.
            if (tokenData.Length < DEFAULLT_NUMOFSAT)
                return false;

            // GGA layout: time at 1, latitude and N/S at 2-3, longitude and E/W at 4-5, quality at
            // 6, satellites at 7, HDOP at 8, altitude at 9.
            bool rc = DecodePosition(prop, tokenData, 1, 6, 7, 2, 9, 8);
            // Refreshed even when the position failed to decode; RMC checks this status before
            // writing position.
            prop.GxggaMessageRxStatus.Update();
            prop.PositionStatus.Update();

            return rc;
        }

        /// <summary>
        /// VTG - 進行方向と速力
        /// Course Over Ground and Ground Speed
        /// NMEA              Course   True         Course   Min          Speed   Knots         Speed   Km/h         Mode
        /// $GPVTG,  54.700,T    ,        34.9,M,         5.5,N,       10.2,K,N*48
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="tokenData"></param>
        /// <returns></returns>
        private static bool DecodeGxvtgMessage(GnssProperties prop, string[] tokenData)
        {
            if (tokenData.Length < 8)
                return false;

            bool rc = true;

            // 方位角（真方位）
            float heading;
            // The true course from field 1 is negated and wrapped: 54.7 becomes -54.7, then 305.3.
            // Adding 360 before the modulo keeps the result non-negative for courses from 0 to
            // 360. A failed parse keeps the previous heading.
            if (float.TryParse(tokenData[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out heading))
            {
                prop.SingleAntennaHeading = -1 * heading;
                prop.SingleAntennaHeading = (prop.SingleAntennaHeading + 360) % 360;
            }
            else
            {
                rc = false;
            }

            // 速度
            float velocity;
            // Field 7 is the speed in km/h; multiplying by 1000 and dividing by 3600 gives metres
            // per second, so 10.2 km/h becomes about 2.83.
            if (float.TryParse(tokenData[7], System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out velocity))
            {
                prop.SingleAntennaVelocity = (velocity * 1000) / 3600;
                prop.SingleAntennaHeadingAndVelocityStatus.Update();
            }
            else
            {
                rc = false;
            }

            // Statuses are refreshed even when a field failed, and RMC skips course and speed
            // while the VTG status is active.
            prop.GxvtgMessageRxStatus.Update();
            prop.SingleAntennaHeadingAndVelocityStatus.Update();

            return rc;
        }

        /// <summary>
        /// RMC - 推奨最小データサンプル
        /// Recommended Minimum Data Sample
        /// $GPRMC,093958.00,A,3552.73116,N,13945.32281,E,0.0,0.0,200806,8.3,W*69
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="tokenData"></param>
        /// <returns></returns>
        private static bool DecodeGxrmcMessage(GnssProperties prop, string[] tokenData)
        {
            bool rc = true;

            // RMC layout: time at 1, latitude at 3-4, longitude at 5-6, speed in knots at 7,
            // course at 8. The -1 indices make DecodePosition skip quality, satellites, altitude
            // and HDOP, so the point gets altitude 0.
            if (tokenData.Length < DEFAULLT_NUMOFSAT)
                return false;

            // GGA または PTNL,GGK を受信中であれば位置は更新しない
            if (!prop.GxggaMessageRxStatus.IsActive && !prop.PtnlGgkMessageRxStatus.IsActive)
            {
                // pos
                rc = DecodePosition(prop, tokenData, 1, -1, -1, 3, -1, -1);
                // The position status is refreshed only when RMC supplied the position.
                prop.PositionStatus.Update();
            }


            // VTG を受信中でなければ採用する
            if (!prop.GxvtgMessageRxStatus.IsActive)
            {
                // heading
                float cog;
                // The course is negated and wrapped as in VTG; unlike VTG, a failed parse clears
                // the heading to null.
                if (float.TryParse(tokenData[8], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out cog))
                {
                    prop.SingleAntennaHeading = -1 * cog;
                    prop.SingleAntennaHeading = (prop.SingleAntennaHeading + 360) % 360;
                }
                else
                {
                    prop.SingleAntennaHeading = null;
                    rc = false;
                }

                // velocity
                float velocity;
                if (float.TryParse(tokenData[7], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture,
                    out velocity))
                {
                    // Knots to metres per second: 10 knots gives about 5.14 m/s. A failed parse
                    // sets the speed to 0.
                    prop.SingleAntennaVelocity = velocity * 0.51444450f;
                }
                else
                {
                    prop.SingleAntennaVelocity = 0;
                    rc = false;
                }

                prop.SingleAntennaHeadingAndVelocityStatus.Update();
            }

            return rc;
        }

        /// <summary>
        /// ZDA - 時刻日付記録
        /// Time and Date
        /// NMEA   UTC                    Day Mon Yr ZH   ZM
        /// $GPZDA,064451.60             ,23,06,2010,,00*67<CR><LF>
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="tokenData"></param>
        /// <returns></returns>
        private static bool DecodeGxzdaMessage(GnssProperties prop, string[] tokenData)
        {
            bool rc = true;

            // ZDA layout: time at 1, day at 2, month at 3, year at 4. Each field is parsed on its
            // own, so one bad field leaves the others updated and only makes the result false.
            if (tokenData.Length < 7)
                return false;

            float utc;
            if (float.TryParse(tokenData[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture,
                out utc))
            {
                prop.UtcTimeRaw = utc;
                prop.UtcTimeEnabled = true;

            }
            else { rc = false; };

            int day;
            if (int.TryParse(tokenData[2], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture,
                out day))
            {
                prop.UtcDay = day;
            }
            else { rc = false; };

            int month;
            if (int.TryParse(tokenData[3], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture,
                out month))
            {
                prop.UtcMonth = month;
            }
            else { rc = false; };

            int year;
            if (int.TryParse(tokenData[4], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture,
                out year))
            {
                prop.UtcYear = year;
            }
            else { rc = false; };

            prop.GxzdaMessageRxStatus.Update();

            return rc;
        }

        /// <summary>
        /// HEHDT - True Heading from HEMISPHERE
        /// $HEHDT,258.4,T*14<CR><LF>
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="tokenData"></param>
        /// <returns></returns>
        private static bool DecodeHehdtMessage(GnssProperties prop, string[] tokenData)
        {
            if (tokenData.Length < 2)
                return false;

            bool rc = true;

            float heading;
            if (float.TryParse(tokenData[1], System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out heading))
            {
                // The true heading is negated without wrapping, so 258.4 is stored as -258.4.
                prop.MultiAntennaHeading = -1 * heading;
            }
            else { rc = false; };

            // The status is refreshed even if the heading failed to parse.
            prop.MultiAntennaAttitudeStatus.Update();

            return rc;
        }

        /// <summary>
        /// HEROT - Rate of Turn from HEMISPHERE
        /// $HEROT,-130.3,A*39<CR><LF>
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="tokenData"></param>
        /// <returns></returns>
        private static bool DecodeHerotMessage(GnssProperties prop, string[] tokenData)
        {
            if (tokenData.Length < 2)
                return false;

            bool rc = true;

            float herot;
            if (float.TryParse(tokenData[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out herot))
            {
                // Negates the rate and divides by 60, turning the per-minute rate into a
                // per-second one: -130.3 becomes about 2.17.
                prop.GyroHeadingVelocity = (-herot)/60;
                prop.GyroHeadingVelocityEnabled = true;
            }
            else { rc = false; };

            prop.HerotMessageRxStatus.Update();

            return rc;
        }

        /// <summary>
        /// HCHDM - Magnetic Heading from HEMISPHERE
        /// $HCHDM,194.4,M*3A<CR><LF>
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="tokenData"></param>
        /// <returns></returns>
        private static bool DecodeHchdmMessage(GnssProperties prop, string[] tokenData)
        {
            if (tokenData.Length < 2)
                return false;

            bool rc = true;

            float hchdm;
            if (float.TryParse(tokenData[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out hchdm))
            {
                // The magnetic heading is negated like the other headings; when parsing fails, the
                // enabled flag stays as it was.
                prop.GeoMagHeading = -hchdm;
                prop.GeoMagHeadingEnabled = true;
            }
            else { rc = false; };

            prop.HchdmMessageRxStatus.Update();

            return rc;
        }

        /// <summary>
        /// PSAT,HPR - 姿勢データ
        ///	Hemisphere - Attitude
        ///	$PSAT,HPR,145912.50,352.6,-0.8,-1.8*32<CR><LF>
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="tokenData"></param>
        /// <returns></returns>
        private static bool DecodePsatMessage(GnssProperties prop, string[] tokenData)
        {
            if (tokenData.Length < 6)
                return false;

            bool rc = true;

            // Only the HPR variant is decoded; other PSAT sentences return false without touching
            // prop.
            if (tokenData[1] != "HPR")
                return false;

            // Fields: time at 2, heading at 3, pitch at 4, roll at 5.
            float utc;
            if (float.TryParse(tokenData[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture,
                out utc))
            {
                prop.UtcTimeRaw = utc;
                prop.UtcTimeEnabled = true;

            }
            else { rc = false; };

            float heading;
            // The heading is negated without wrapping. An unparsable heading, pitch or roll is set
            // to null, while the other values are still written.
            if (float.TryParse(tokenData[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out heading))
            {
                prop.MultiAntennaHeading = -1 * heading;
            }
            else
            {
                prop.MultiAntennaHeading = null;
                rc = false;
            };

            float pitch;
            if (float.TryParse(tokenData[4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out pitch))
            {
                prop.Pitch = pitch;
            }
            else
            {
                prop.Pitch = null;
                rc = false;
            };

            float roll;
            if (float.TryParse(tokenData[5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out roll))
            {
                prop.Roll = roll;
            }
            else
            {
                prop.Roll = null;
                rc = false;
            };

            prop.MultiAntennaAttitudeStatus.Update();

            return rc;
        }

        /// <summary>
        /// PNTL GGK - 位置と姿勢
        /// 
        /// $PTNL,GGK,hhmmss.ss,yymmdd,nn,ddmm.mmmmmmmm,n,dddmm.mmmmmmmm,e,q,xx,y.y,z.z(CR)(LF)
        /// 
        /// For example:
        /// $PTNL,GGK,074749.60,090213,3537.09061,N,13939.70022,E,2,11,7845534.477,18.6,M,479.15*78
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="tokenData"></param>
        /// <returns></returns>
        private static bool DecodePtnlMessage(GnssProperties prop, string[] tokenData)
        {
            if (tokenData.Length < 12)
                return false;

            bool rc = true;

            // Only GGK is decoded; other PTNL sentences return false before prop changes.
            if (tokenData[1] != "GGK")
                return false;

            // GGK layout: time at 2, latitude at 4-5, longitude at 6-7, quality at 8, satellites
            // at 9, altitude at 11; the date at 3 and the DOP at 10 are not read.
            rc = DecodePosition(prop, tokenData, 2, 8, 9, 4, 11, -1);
            prop.PtnlGgkMessageRxStatus.Update();
            prop.PositionStatus.Update();

            return rc;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="tokenData"></param>
        /// <param name="utcDateIndex"></param>
        /// <param name="statusIndex"></param>
        /// <param name="numOfSatIndex"></param>
        /// <param name="latLonStartIndex"></param>
        /// <param name="zIndex"></param>
        /// <param name="hdopIndex"></param>
        /// 
        /// <returns></returns>
        private static bool DecodePosition(GnssProperties prop, string[] tokenData, int utcDateIndex, int statusIndex, int numOfSatIndex, int latLonStartIndex,
                                     int zIndex, int hdopIndex)
        {
            // The required length comes from the highest index used, counting the E/W letter at
            // latLonStartIndex + 3. Negative indices mark absent fields and drop out of the
            // maximum, and the HDOP index is not counted. For RMC the maximum is 6, so at least 7
            // tokens are needed.
            int maxIndex = Math.Max(utcDateIndex, Math.Max(statusIndex, Math.Max(numOfSatIndex, Math.Max(latLonStartIndex + 3, zIndex))));

            if (tokenData.Length < maxIndex + 1)
                return false;

            bool rc = true;

            // UTC of position

            float utc;
            // A bad time makes the result false, but decoding continues, so the position can still
            // be updated.
            if (float.TryParse(tokenData[utcDateIndex], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture,
                out utc))
            {
                prop.UtcTimeRaw = utc;
                prop.UtcTimeEnabled = true;
            }
            else { rc = false; };

            //
            // Gps Status
            //
            int gpsStatus;
            // Quality, satellite count and HDOP are optional: a negative index or an unparsable
            // value leaves the old value and does not change the result.
            if (0 <= statusIndex && int.TryParse(tokenData[statusIndex], out gpsStatus))
            {
                prop.GnssStatus = (GnssProperties.GnssStatusEnum)gpsStatus;
            }

            // Satellite NO:
            int numOfSat;
            if (0 <= numOfSatIndex && int.TryParse(tokenData[numOfSatIndex], out numOfSat))
            {
                prop.NumOfSats = numOfSat;
            }

            // DOP: HDOP
            float hdop;
            if (0 <= hdopIndex && float.TryParse(tokenData[hdopIndex], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out hdop))
            {
                prop.Hdop = hdop;
            }

            //
            // LatLonPoint
            //

            // NS
            string latHemisphere = tokenData[latLonStartIndex + 1];
            // Latitude
            double rad1;

            // EW
            string lonHemisphere = tokenData[latLonStartIndex + 3];
            // Longitude
            double rad2;

            // Altitude
            double alt = 0;

            // Without an altitude index, the point gets altitude 0. An EHT marker is removed
            // before parsing. A value outside -11000 (exclusive) to 50000 (inclusive) makes the
            // result false but is still used for the point.
            if (0 <= zIndex)
            {
                if (double.TryParse(tokenData[zIndex].Replace("EHT", ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out alt))
                {
                    if (!(-11000 < alt && alt <= 50000))
                    {
                        rc = false;
                    }
                }
                else { rc = false; };
            }

            // Both coordinates must parse, convert through Calc.ToDegree and fall within 0..90 and
            // 0..180 before the point is replaced; otherwise the position and UTM point keep their
            // previous values.
            if (double.TryParse(tokenData[latLonStartIndex], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out rad1) &&
                double.TryParse(tokenData[latLonStartIndex + 2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out rad2))
            {
                rad1 = Calc.ToDegree(rad1);
                rad2 = Calc.ToDegree(rad2);

                if (0.0 <= rad1 && rad1 <= 90.0 && 0.0 <= rad2 && rad2 <= 180.0)
                {
                    // The hemisphere letter gives the sign: only S and W negate, and any other
                    // letter, including an empty field, leaves the value positive. The UTM point
                    // is recomputed from the new point so the two stay consistent.
                    prop.LatLonPoint = new LatLonPoint(rad1 * (latHemisphere == "S" ? -1 : 1),
                                                        rad2 * (lonHemisphere == "W" ? -1 : 1),
                                                        alt);

                    prop.UtmPoint = prop.LatLonPoint.ToUtmPoint();
                }
                else { rc = false; };
            }
            else { rc = false; };

            return rc;
        }

        //$GPGGA,092741.00,3552.49502,N,13945.30800,E,2,10,0.89,35.1,M,0.0,M,5.0,5555*21<CR><LF>
        public static string ToNmeaString(GnssProperties prop)
        {
            // Passes the class defaults to the full overload.
            return ToNmeaString(prop, DEFAULT_GPSSTATUS, DEFAULLT_NUMOFSAT, DEFAULLT_DOP, DEFAULLT_AGEOFDGPSDATAREC, DEFAULLT_BASESTATIONID);
        }

        public static string ToNmeaString(GnssProperties prop, int gpsStatus, int numOfSat, double dop, double ageOfDgpsDataRec, int baseStationId)
        {
            //  $GPGGA,092741.00,3552.49502,N,13945.30800,E,2,10,0.89,35.1,M,0.0,M,5.0,5555*21<CR><LF>

            const string format = "$GPGGA,{0:HHmmss.ff},{1:0000.000000},{2},{3:00000.000000},{4},{5},{6:00},{7:0.0},{8:0.00},M,{9:0.00},M,{10:0.0},{11:0000}";

            // Fields in order: the current UTC time, then absolute latitude and longitude in
            // degree-minutes with hemisphere letters taken from their signs (zero counts as N and
            // E). Quality and satellite count come from prop, then a fixed DOP, altitude from
            // LatLonPoint.Z, separation 0, a fixed age and station 1.
            var list = new object[]
            {
                Aid.Utility.Common.DateTimeProxy.Now.ToUniversalTime(),
                Calc.ToDegreeMinutes(Math.Abs(prop.LatLonPoint.Lat)),
                Math.Sign(prop.LatLonPoint.Lat) >= 0 ? "N" : "S",
                Calc.ToDegreeMinutes(Math.Abs(prop.LatLonPoint.Lon)),
                Math.Sign(prop.LatLonPoint.Lon) >= 0 ? "E" : "W",
                (int)prop.GnssStatus,
                prop.NumOfSats,
                DEFAULLT_DOP,
                prop.LatLonPoint.Z,
                0,
                DEFAULLT_AGEOFDGPSDATAREC,
                1
            };

            return NmeaChecksum.AddChecksum(string.Format(format, list));
        }

        public static void SetAndroidLocation(GnssProperties prop,
                                              GnssProperties.GnssStatusEnum gnssStatus,
                                              float utcTimeRaw,
                                              double lat,
                                              double lon,
                                              double? altitude,
                                              float? hdop,
                                              float? geoMagHeading,
                                              float? gpsScalarVelocity)
        {
            // Fills prop from a platform location fix instead of a sentence: a missing altitude
            // becomes 0, a missing HDOP 99, a missing heading 0 with GeoMagHeadingEnabled false,
            // and a missing speed 0.
            prop.GnssStatus = gnssStatus;
            prop.UtcTimeRaw = utcTimeRaw;
            prop.UtcTimeEnabled = true;
            prop.LatLonPoint = new LatLonPoint(lat, lon, altitude.GetValueOrDefault());
            prop.UtmPoint = prop.LatLonPoint.ToUtmPoint();
            prop.Hdop = hdop!=null? (float)hdop : 99.0f; 
            // The magnetic heading is negated like the headings decoded from sentences.
            prop.GeoMagHeading = geoMagHeading!=null? -1.0f * (float)geoMagHeading : 0.0f;
            prop.GeoMagHeadingEnabled = geoMagHeading != null;
            prop.SingleAntennaVelocity = gpsScalarVelocity.GetValueOrDefault();
            // Only the heading/velocity and position statuses are refreshed; the GGA and GGK
            // receive statuses that RMC checks are not touched.
            prop.SingleAntennaHeadingAndVelocityStatus.Update();
            prop.PositionStatus.Update();
        }
    }
}

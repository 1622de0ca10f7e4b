/*
 * Turns a loaded field boundary into automatic-driving paths (RefLineItem) for several kinds of
 * field work, and can also build a shrunken copy of the field itself. Each path method rotates the
 * boundary by its reference heading, fits a whole number of equally spaced passes between margins,
 * and then lays out points and arcs on a grid whose unit is one work width, using the inherited
 * AddSettingsPoint, arc and turn helpers. The methods overwrite the inherited WorkWidth as they
 * run, so after a call it holds the width chosen for that field. Vehicle lengths from the base
 * settings decide how many headland laps are needed. A null field throws, while unusable input of
 * any other kind gives null.
 */
using Aid.AgriBusNavi.Sync;
using Aid.TelvoViaNavi.Guidance;
using Aid.Geometry;
using Aid.GeoInfo;
using Aid.Utility.Common;
using System;

namespace Aid.AgriBusNavi.Guidance
{
    /// <summary>
    /// Concrete AutoDrivePathCreator whose path methods all follow one sequence: validate the
    /// field, size the passes, check that the vehicle fits, then emit points into a Polyline
    /// wrapped in a GeoInfoModule. The variants differ only in the order of passes and the shape of
    /// the turns they emit.
    /// </summary>
    public class PathCreatorConcrete : AutoDrivePathCreator
    {
        /// <summary>
        /// 往復作業の経路を生成します。
        /// </summary>
        /// <param name="field">圃場</param>
        /// <exception cref="ArgumentNullException"></exception>
        public override RefLineItem CreatePath(FieldItem field)
        {
            // A null field is a caller error and throws. Every other unusable input below returns
            // null instead, so callers must handle both outcomes.
            if (field is null)
            {
                throw new ArgumentNullException();
            }

            // Only a loaded field that has a shape can be planned. Anything else returns null
            // before WorkWidth is touched.
            if (field.ItemStatus != ItemStatusEnum.Loaded || field.Module is null || field.Module.Shape is null)
            {
                return null;
            }

            // The boundary's reference point and heading define the working frame for every
            // coordinate that follows.
            Polygon poly = field.Module.Shape as Polygon;

            VectorizedPolygon vp;
            var refPoint = poly.RefPoint.UtmPoint;
            // C# % keeps the sign of the left operand, so 450 becomes 90 while -30 stays -30.
            var refDirection = poly.RefDirection % 360;

            // Rotating by minus the heading lines the reference direction up with the local axes.
            // vp is built in that frame, and its Min and Max are used as opposite corners of the
            // field's box.
            var m = Matrix3.RotateAroundAxisZ(-1 * refDirection * UnitConvert.DegToRad);
            vp = new VectorizedPolygon(poly, refPoint, m, false);

            // Extent of the box in the rotated frame. Passes are stacked across X, and each pass
            // runs along Y.
            var size = vp.Max - vp.Min;
            // A zero or negative maximum width would make the pass-count division below divide by
            // zero or flip sign, so it is rejected here.
            if (MaxWorkWidth <= 0)
            {
                return null;
            }
            bool eraseMargin;

            // The box must hold at least one full width plus one margin. Narrower fields give
            // null.
            var margin = MaxWorkWidth + Margin;

            if (size.X < margin)
            {
                eraseMargin = false;
                return null;
            }
            // Removes both margins and one full width, leaving the span between the centres of the
            // first and last passes. Example: width 20, Margin 0.5 and MaxWorkWidth 2 give 20 - 1
            // - 2 = 17.
            size = size - new Vector3(Margin * 2, Margin * 2, 0) - new Vector3(MaxWorkWidth, MaxWorkWidth, 0);
            // Counts the gaps between pass centres. Rounding up keeps every gap at or below
            // MaxWorkWidth: 17 / 2 = 8.5 becomes 9.
            int turnCount = (int)Math.Ceiling(size.X / MaxWorkWidth);
            // turnCount is 0 when the reduced width lies in (-1, 0]; the full width is kept then
            // instead of dividing by zero.
            if (turnCount == 0)
            {
                WorkWidth = MaxWorkWidth;
            }
            else
            {
                // Spreads the span evenly across the gaps: 17 / 9 ≈ 1.889 per pass.
                WorkWidth = size.X / turnCount;
            }
            // Converts gaps into passes: 9 gaps join 10 passes.
            turnCount++;


            // If the evened width is not above MinWorkWidth, the even spacing is dropped and every
            // pass uses MaxWorkWidth. Lx below is then generally not a whole number.
            if (MinWorkWidth < WorkWidth)
            {
                eraseMargin = true;
            }
            else
            {
                WorkWidth = MaxWorkWidth;
                eraseMargin = false;
            }

            // Widens each margin by half of the width given up per pass, which keeps the passes
            // centred. With 1.889 against 2, the margin becomes 0.5 + 0.056 ≈ 0.556; when
            // MaxWorkWidth is kept, it stays equal to Margin.
            var margin2 = new Vector3(Margin + (MaxWorkWidth - WorkWidth) / 2, Margin + (MaxWorkWidth - WorkWidth) / 2, 0);


            // Box size left for work. In the example, 20 - 1.111 = 18.889, which is exactly 10
            // widths of 1.889, so Lx equals the pass count whenever the even width is kept.
            size = vp.Max - vp.Min - margin2 * 2;


            #region 境界ポリゴンの修正

            var p00 = vp.Min + margin2;
            var p10 = vp.Max - margin2;

            var m2 = Matrix3.RotateAroundAxisZ(refDirection * UnitConvert.DegToRad);


            var ExtendedPoints = new Vector3[]
            {
                new Vector3(p00.X, p00.Y, 0),
                new Vector3(p00.X, p10.Y, 0),
                new Vector3(p10.X, p10.Y, 0),
                new Vector3(p10.X, p00.Y, 0),
            };

            Polygon amt = new Polygon();
            for (int i = 0; i < 4; i++)
            {
                amt.AddNew(UtmPoint.Zero);
            }
            for (int i = 0; i < 4; i++)
            {
                amt[i].UtmPoint = refPoint + m2 * ExtendedPoints[i];
            }


            amt.RefPoint.UtmPoint = poly[0].UtmPoint;
            amt.RefDirection = refDirection;
            #endregion

            // Field size measured in passes. Every coordinate given to the point helpers below
            // uses these work-width units, so lanes are 1 apart.
            var Lx = size.X / WorkWidth;
            var Ly = size.Y / WorkWidth;
            _ = Lx % 1;
            _ = Ly % 1;

            // Front reach is wheelbase plus front overhang, and rear reach is the longer of rear
            // overhang and implement length. Their sum is the full length that the headland must
            // hold.
            var TurningCenterToFrontAxle = WheelBase + FrontOverhang;
            var turningCenterToRearAxle = Math.Max(RearOverhang, RearImplementLength);
            var rearTireOffset = RearTireSize / 2;
            var turningDistanceFromFront = (TurningCenterToFrontAxle + turningCenterToRearAxle);

            // Headland laps needed for the full length to fit inside them, never fewer than 2.
            // Example: a length of 4.5 over 1.889 is 2.38, which rounds up to 3 laps.
            var lCount = (int)Math.Max(2, Math.Ceiling(turningDistanceFromFront / WorkWidth));

            // Headland laps run along all four sides, so both directions need at least twice
            // lCount lanes. With lCount 3, an Lx of 10 passes while an Lx of 5 gives null.
            if (Lx < (lCount * 2) || Ly < (lCount * 2))
            {
                return null;
            }

            // Collects every point of the path and takes the same heading as the boundary.
            var pline = new Polyline(AutoDrivePathNumericAttributeInfo.NumericAttriuteSettings)
            {
                RefDirection = refDirection
            };

            var pmod = new GeoInfoModule(pline);
            // The same vehicle lengths converted to lanes to match the coordinate units: front
            // reach, rear reach, half the rear tyre and full length. With WorkWidth 1.889 and a
            // length of 4.5, L4 ≈ 2.38.
            var LTurningCenterToFront = TurningCenterToFrontAxle / WorkWidth;
            var L2 = turningCenterToRearAxle / WorkWidth;
            var L3 = rearTireOffset / WorkWidth;
            var L4 = turningDistanceFromFront / WorkWidth;

            // 基準を左下とした左上座標
            var ox1 = 0;
            // ox and oy are the box edges, and nx and ny are the centre lines of the outermost
            // lanes, half a lane inside each edge. With Lx 10, nx1 is 0.5 and nx2 is 9.5.
            var ox2 = Lx;
            var oy1 = 0;
            var oy2 = Ly;
            var nx1 = ox1 + 0.5;
            var nx2 = Lx - 0.5;
            var ny1 = oy1 + 0.5;
            var ny2 = Ly - 0.5;
            // Passed unchanged to every arc call in this method.
            var circleOption = 1;

            #region solve_2

            // Inner passes exist only when the pass count exceeds the lanes the headlands take on
            // both sides. With 10 passes and 3 laps there are 10 - 6 = 4 inner passes, indices 0
            // to 3.
            if ((lCount * 2) < (turnCount - 0))
            {
                // Inner lanes are walked from the right, starting just inside the lCount
                // right-hand headland lanes and moving one lane left on each step.
                for (int i = 0; i < (turnCount - lCount * 2); i++)
                {
                    // Even passes start near the bottom and turn at the top; odd passes start near
                    // the top and turn at the bottom. Consecutive passes therefore run in opposite
                    // directions.
                    if (i % 2 == 0)
                    {
                        #region add working path

                        // Start of an upward pass, lCount plus the rear reach above the bottom
                        // edge, which keeps the start clear of the bottom headland.
                        AddSettingsPoint(pline, vp, nx2 - (lCount + i), oy1 + (lCount + L2),
                            +1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

                        // All but the last inner pass change lanes at the top with a half circle
                        // of radius 0.5. Its centre sits halfway between this lane and the next
                        // one to the left, so it ends exactly one lane over.
                        if (i < (turnCount - lCount * 2 - 1))
                        {
                            // move to right.
                            AddCircularSettingsPointPath(pline, vp, -90, +90,
                                40,
                                nx2 - (lCount + i + 0.5),
                                oy2 - (lCount - L2),
                                0.5, 1, circleOption, 1);
                        }
                        else
                        {
                            // easier.
                            AddCircularSettingsPointPath(pline, vp, -90, 0,
                                20,
                                nx2 - (lCount + i + 0.5),
                                oy2 - (lCount - L2),
                                0.5, 1, circleOption, 1);

                            // The last pass instead uses quarter arcs. The first turns beside this
                            // lane at the top, and this one sits beside the leftmost lane nx1, so
                            // the vehicle crosses the remaining lanes along the top.
                            AddCircularSettingsPointPath(pline, vp, 0, +90,
                                20,
                                nx1 + 0.5,
                                oy2 - (lCount - L2),
                                0.5, 1, circleOption, 1);

                            // Down the leftmost lane to a quarter arc one lane above the bottom
                            // edge, turning onto the bottom row ny1.
                            AddCircularSettingsPointPath(pline, vp, 90, 180,
                                20,
                                nx1 + 0.5,
                                oy1 + 1,
                                0.5, 1, circleOption, 1);

                            // A bottom-row point L4 in from the left lane flagged -1, then one L2
                            // from the left edge flagged +1. The second point lies back toward the
                            // edge, so the row is run in the opposite direction before the
                            // headland laps begin.
                            AddSettingsPoint(pline, vp, nx1 + L4, ny1, -1, 0, 0, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                            AddSettingsPoint(pline, vp, ox1 + L2, ny1, 1, 1, 0, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                        }
                        #endregion add working path
                    }
                    else
                    {
                        #region add working path

                        // Start of a downward pass, lCount plus half the rear reach below the top
                        // edge.
                        AddSettingsPoint(pline, vp,
                            nx2 - (lCount + i),
                            oy2 - (lCount + L2 * 0.5),
                             1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

                        // All but the last odd pass change lanes at the bottom, with the arc
                        // centre again halfway between this lane and the next one to the left.
                        if (i < (turnCount - lCount * 2 - 1))
                        {
                            // move to left.
                            AddCircularSettingsPointPath(pline, vp, 270, +90,
                                40,
                                nx2 - (lCount + i) - 0.5,
                                oy1 + (lCount - L2),
                                0.5, 1, circleOption, 1);
                        }
                        else
                        {
                            // easier.
                            AddCircularSettingsPointPath(pline, vp, 90, 180,
                                20,
                                nx2 - (lCount + i) + 0.5,
                                oy1 + 1,
                                0.5, 1, circleOption, 1);

                            // After a single quarter arc onto the bottom row, the last downward
                            // pass ends with the same -1 then +1 pair as the even branch, starting
                            // L4 to the right of this lane.
                            AddSettingsPoint(pline, vp, nx2 - (lCount + i) + L4, ny1, -1, 0, 0, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                            AddSettingsPoint(pline, vp, ox1 + L2, ny1, 1, 1, 0, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                        }
                        #endregion
                    }
                }
            }
            #endregion
            #region solve_1
            // Headland laps spiral inward. Lap i runs round the ring i lanes in from every edge,
            // so lCount laps cover the strips that the inner passes leave free.
            for (int i = 0; i < lCount; i++)
            {
                #region 左端旋回部
                // A radius-0.5 corner arc whose centre is half a lane in from both lane nx2 - i
                // and row ny1 + i, so it meets both lines.
                AddCircularSettingsPointPath(pline, vp, 180, 270,
                    10,
                    nx2 - i - 0.5,
                    ny1 + i + 0.5,
                    0.5, 1, circleOption, 1);
                #endregion
                #region ステアリングが右いっぱいの時、一定距離円で機体が回る状態から外側に外れる大きさ
                // Each corner is followed by a pair on the new straight: a point L4 past the
                // corner flagged -1, then one L2 from the field edge flagged +1. The second point
                // lies back toward the edge, so the line is run in the opposite direction.
                AddSettingsPoint(pline, vp, nx2 - i, ny1 + (i + L4), -1, 0, 0, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

                AddSettingsPoint(pline, vp, nx2 - i, oy1 + L2, 1, 1, 0, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                #endregion
                #region 右下旋回部
                // Corner at the top of this ring's right-hand lane, centred half a lane in from
                // lane nx2 - i and row ny2 - i.
                AddCircularSettingsPointPath(pline, vp, 270, 360,
                    10,
                    nx2 - i - 0.5,
                    ny2 - i - 0.5,
                    0.5, 1, circleOption, 1);
                #endregion
                #region ステアリングが右いっぱいの時、一定距離円で機体が回る状態から外側に外れる大きさ
                // The same pair on the top row: L4 left of the corner, then back to L2 from the
                // right edge.
                AddSettingsPoint(pline, vp, nx2 - (i + L4), ny2 - i, -1, 0, 0, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

                AddSettingsPoint(pline, vp, ox2 - L2, ny2 - i, 1, 1, 0, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                #endregion
                #region 右上旋回部
                // Corner at the top of this ring's left-hand lane.
                AddCircularSettingsPointPath(pline, vp, 0, +90,
                    10,
                    nx1 + i + 0.5,
                    ny2 - i - 0.5,
                    0.5, 1, circleOption, 1);
                #endregion
                #region ステアリングが右いっぱいの時、一定距離円で機体が回る状態から外側に外れる大きさ
                // The same pair on the left lane: L4 below the corner, then back up to L2 from the
                // top edge.
                AddSettingsPoint(pline, vp, nx1 + i, ny2 - (i + L4), -1, 0, 0, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

                AddSettingsPoint(pline, vp, nx1 + i, oy2 - L2, 1, 1, 0, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                #endregion

                // All laps but the last close onto the bottom row one lane higher, at ny1 + i + 1.
                // This is what steps the next lap one ring inward.
                if (i < lCount - 1)
                {
                    #region 左上旋回部
                    AddCircularSettingsPointPath(pline, vp, +90, 180,
                        10,
                        nx1 + i + 0.5,
                        ny1 + (i + 1) + 0.5,
                        0.5, 1, circleOption, 1);
                    #endregion
                    #region ステアリングが右いっぱいの時、一定距離円で機体が回る状態から外側に外れる大きさ
                    // The pair on that raised bottom row: L4 right of the corner, then back to L2
                    // from the left edge.
                    AddSettingsPoint(pline, vp, nx1 + i + L4, ny1 + (i + 1), -1, 0, 0, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

                    AddSettingsPoint(pline, vp, ox1 + L2, ny1 + (i + 1), 1, 1, 0, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                    #endregion
                }
                else
                {
                    #region ステアリングが右いっぱいの時、一定距離円で機体が回る状態から外側に外れる大きさ
                    // The last lap ends on its left lane at the front reach above the bottom edge,
                    // flagged 0 rather than ±1.
                    AddSettingsPoint(pline, vp, nx1 + i, oy1 + LTurningCenterToFront, 0, 0, 0, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                    #endregion
                }
            }
            #endregion

            // The name is the field name, a fixed suffix and today's short date from
            // DateTimeProxy, formatted by the current culture.
            pmod.Name = field.Name + " 自動作業経路 : " + DateTimeProxy.Now.ToShortDateString();
            // The result links back to the field by module key and name, and marks every collected
            // point, from index 0 to the last, as the reference line.
            return new RefLineItem(pmod,
                field.ConnectUsername, field.SessionId, "", MinWorkWidth, true)
            {
                FieldItemKey = field.ModuleKey,
                FieldName = field.Name,
                Name = pmod.Name,
                RefLineType = RefLineItem.RefLineTypeEnum.Path,
                RefLineStartIndex = 0,
                RefLineEndIndex = pline.Count - 1
            };
        }
        /// <summary>
        /// 耕起の自動作業経路を作成します。
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public RefLineItem CreatePathForTilling(FieldItem field)
        {
            // Validation and width fitting match CreatePath step for step; only the emitted points
            // differ.
            if (field is null)
            {
                throw new ArgumentNullException();
            }

            if (field.ItemStatus != ItemStatusEnum.Loaded || field.Module is null || field.Module.Shape is null)
            {
                return null;
            }

            Polygon poly = field.Module.Shape as Polygon;

            #region 境界情報をマップ座標でセットアップ
            var refPoint = poly.RefPoint.UtmPoint;
            // The heading is kept within one turn in the same way as in CreatePath.
            var refDirection = poly.RefDirection % 360;

            var m = Matrix3.RotateAroundAxisZ(-1 * refDirection * UnitConvert.DegToRad);
            var vp = new VectorizedPolygon(poly, refPoint, m, false);

            // Bounding box of the rotated boundary, as in CreatePath.
            var size = vp.Max - vp.Min;
            if (MaxWorkWidth <= 0)
            {
                return null;
            }
            bool eraseMargin;
            var margin = MaxWorkWidth + Margin;
            if (size.X < margin)
            {
                eraseMargin = false;
                return null;
            }

            // Same reduction as in CreatePath: both margins and one full width come off, leaving
            // the span between the outer pass centres.
            size = size - new Vector3(Margin * 2, Margin * 2, 0) - new Vector3(MaxWorkWidth, MaxWorkWidth, 0);
            // Gap count rounded up, then evened into WorkWidth and turned into a pass count,
            // following the worked example in CreatePath.
            int turnCount = (int)Math.Ceiling(size.X / MaxWorkWidth);
            if (turnCount == 0)
            {
                WorkWidth = MaxWorkWidth;
            }
            else
            {
                WorkWidth = size.X / turnCount;
            }
            turnCount++;

            // Falls back to MaxWorkWidth when the evened width is not above MinWorkWidth.
            if (MinWorkWidth < WorkWidth)
            {
                eraseMargin = true;
            }
            else
            {
                WorkWidth = MaxWorkWidth;
                eraseMargin = false;
            }

            // Margin widened by half of the width given up per pass, so the passes stay centred.
            var margin2 = new Vector3(Margin + (MaxWorkWidth - WorkWidth) / 2, Margin + (MaxWorkWidth - WorkWidth) / 2, 0);
            size = vp.Max - vp.Min - margin2 * 2;

            #region 境界ポリゴンの修正

            var p00 = vp.Min + margin2;
            var p10 = vp.Max - margin2;

            var m2 = Matrix3.RotateAroundAxisZ(refDirection * UnitConvert.DegToRad);

            var ExtendedPoints = new Vector3[]
            {
                new Vector3(p00.X, p00.Y, 0),
                new Vector3(p00.X, p10.Y, 0),
                new Vector3(p10.X, p10.Y, 0),
                new Vector3(p10.X, p00.Y, 0),
            };

            Polygon amt = new Polygon();
            for (int i = 0; i < 4; i++)
            {
                amt.AddNew(UtmPoint.Zero);
            }
            for (int i = 0; i < 4; i++)
            {
                amt[i].UtmPoint = refPoint + m2 * ExtendedPoints[i];
            }

            amt.RefPoint.UtmPoint = poly[0].UtmPoint;
            amt.RefDirection = refDirection;
            #endregion
            #endregion
            #region 境界情報をマップ座標でセットアップ（適用）
            // Field size in lanes. It equals the pass count whenever the evened width is kept.
            var Lx = size.X / WorkWidth;
            var Ly = size.Y / WorkWidth;

            _ = Lx % 1;
            _ = Ly % 1;

            var TurningCenterToFrontAxle = WheelBase + FrontOverhang;
            var turningCenterToRearAxle = Math.Max(RearOverhang, RearImplementLength);
            var rearTireOffset = RearTireSize / 2;
            var turningDistanceFromFront = (TurningCenterToFrontAxle + turningCenterToRearAxle);

            // Headland laps from the full vehicle length, at least 2.
            var lCount = (int)Math.Max(2, Math.Ceiling(turningDistanceFromFront / WorkWidth));

            // Both directions must hold headland laps on each side, or null is returned.
            if (Lx < (lCount * 2) || Ly < (lCount * 2))
            {
                return null;
            }

            var pline = new Polyline(AutoDrivePathNumericAttributeInfo.NumericAttriuteSettings)
            {
                RefDirection = refDirection
            };

            var pmod = new GeoInfoModule(pline);
            var LTurningCenterToFront = TurningCenterToFrontAxle / WorkWidth;
            var L2 = turningCenterToRearAxle / WorkWidth;
            var L3 = rearTireOffset / WorkWidth;
            var L4 = turningDistanceFromFront / WorkWidth;

            // 基準を左下とした左上座標
            var ox1 = 0;
            var ox2 = Lx;
            var oy1 = 0;
            var oy2 = Ly;
            var nx1 = ox1 + 0.5;
            var nx2 = Lx - 0.5;
            var ny1 = oy1 + 0.5;
            var ny2 = Ly - 0.5;
            #endregion

            #region Start pass on bottom edge 
            // Opening move on the first inner lane nx2 - lCount: start L2 above the bottom edge,
            // go to lCount (flagged -1), then return to L2.
            AddSettingsPoint(pline, vp, nx2 - lCount, oy1 + L2,1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

            AddSettingsPoint(pline, vp, nx2 - lCount, oy1 + lCount,-1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

            AddSettingsPoint(pline, vp, nx2 - lCount, oy1 + L2, 1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
            #endregion

            #region solve_2
            // Unlike CreatePath, inner passes depend on a fixed test of more than 6 passes. The
            // loop can still run zero times; for example, 8 passes with 4 laps leave 8 - 8 = 0
            // inner lanes.
            if (6 < (turnCount - 0))
            {
                for (int i = 0; i < (turnCount - lCount * 2); i++)
                {
                    if (i % 2 == 0)
                    {
                        #region add working path
                        // An upward pass runs from lCount plus half the rear tyre above the bottom
                        // to L2 past the top headland line oy2 - lCount.
                        AddSettingsPoint(pline, vp, nx2 - (lCount + i), oy1 + lCount + L3,
                             1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                        AddSettingsPoint(pline, vp, nx2 - (lCount + i), oy2 - lCount + L2,
                            +1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

                        // All but the last even pass turn right into the next lane with a half
                        // circle, then add two points on that lane.
                        if (i < (turnCount - lCount * 2 - 1))
                        {
                            // move to right.
                            AddCircularSettingsPointPath(pline, vp, -90, +90, 20,
                                nx2 - (lCount + i + 0.5),
                                oy2 - (lCount - L2),
                                0.5);

                            // The next lane is entered 1.3 × L4 below its top lane centre, flagged
                            // -1, and then run back to L2 + 1 below the top edge. With L4 2.38,
                            // the first point lies about 3.09 lanes below ny2.
                            AddSettingsPoint(pline, vp, nx2 - (lCount + i + 1), ny2 - L4 * 1.3, -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                            AddSettingsPoint(pline, vp, nx2 - (lCount + i + 1), oy2 - (L2 + 1), 1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                        }
                        else
                        {
                            // easier.
                            AddCircularSettingsPointPath(pline, vp, -90, 0, 10,
                                nx2 - (lCount + i + 0.5),
                                oy2 - (lCount - L2),
                                0.5);

                            // As in CreatePath, the last even pass crosses along the top to the
                            // leftmost lane and then down to the bottom row. These arc calls use
                            // the shorter argument list.
                            AddCircularSettingsPointPath(pline, vp, 0, +90, 10,
                                nx1 + 0.5,
                                oy2 - (lCount - L2),
                                0.5);

                            AddCircularSettingsPointPath(pline, vp, 90, 180, 10,
                                nx1 + 0.5,
                                oy1 + 1,
                                0.5);

                            // The same bottom-row pair as in CreatePath, flagged -1 then +1,
                            // before the headland laps.
                            AddSettingsPoint(pline, vp,
                              nx1 + L4, ny1, -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

                            AddSettingsPoint(pline, vp, ox1 + L2, ny1, 1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                        }
                        #endregion add working path
                    }
                    else
                    {
                        #region add working path

                        // A downward pass runs from half the rear tyre below the top headland line
                        // to L2 below the bottom headland line oy1 + lCount.
                        AddSettingsPoint(pline, vp, nx2 - (lCount + i), oy2 - lCount - L3,
                               1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                        AddSettingsPoint(pline, vp, nx2 - (lCount + i), oy1 + lCount - L2,
                             1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

                        // All but the last odd pass turn at the bottom into the next lane to the
                        // left.
                        if (i < (turnCount - lCount * 2 - 1))
                        {
                            // move to left.
                            AddCircularSettingsPointPath(pline, vp, 270, +90, 20,
                                nx2 - (lCount + i) - 0.5,
                                oy1 + (lCount - L2),
                                0.5);

                            // Mirrors the top case: enter the next lane 1.3 × L4 above the bottom
                            // lane centre, flagged -1, then run back to L2 + 1 above the bottom
                            // edge.
                            AddSettingsPoint(pline, vp,
                               nx2 - (lCount + i + 1), ny1 + L4 * 1.3, -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

                            AddSettingsPoint(pline, vp, nx2 - (lCount + i + 1), oy1 + (L2 + 1), 1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                        }
                        else
                        {
                            // easier.
                            AddCircularSettingsPointPath(pline, vp, 90, 180, 10,
                                nx2 - (lCount + i) + 0.5,
                                oy1 + 1,
                                0.5);

                            // The last downward pass, after one quarter arc, ends with the
                            // bottom-row pair starting L4 right of this lane.
                            AddSettingsPoint(pline, vp,
                                nx2 - (lCount + i) + L4, ny1, -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

                            AddSettingsPoint(pline, vp, ox1 + L2, ny1, 1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                        }
                        #endregion
                    }
                }
            }
            #endregion
            #region solve_1
            // Headland laps as in CreatePath, except that every corner is also approached with an
            // extra pair on the incoming straight.
            for (int i = 0; i < lCount; i++)
            {
                #region 左下旋回部
                // Approach pair before the corner: a point at the front reach short of ring i's
                // right edge, flagged -1, then one a further half tyre (L3) back, flagged +1.
                AddSettingsPoint(pline, vp, ox2 - i - LTurningCenterToFront, ny1 + i, -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                AddSettingsPoint(pline, vp, ox2 - i - (LTurningCenterToFront + L3), ny1 + i, 1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                #endregion left bottom
                #region 左端旋回部
                // Corner arc centred half a lane in from lane nx2 - i and row ny1 + i.
                AddCircularSettingsPointPath(pline, vp, 180, 270, 10,
                    nx2 - i - 0.5,
                    ny1 + i + 0.5,
                    0.5);
                #endregion
                #region ステアリングが右いっぱいの時、一定距離円で機体が回る状態から外側に外れる大きさ

                // Pair after the corner: L4 up the right lane, flagged -1, then back to L2 above
                // the bottom edge.
                AddSettingsPoint(pline, vp, nx2 - i, ny1 + (i + L4), -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                AddSettingsPoint(pline, vp, nx2 - i, oy1 + L2, 1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                #endregion
                #region 右下旋回部
                // The same approach pair on the right lane, measured down from the top edge by the
                // front reach and then by front reach plus L3.
                AddSettingsPoint(pline, vp, nx2 - i, oy2 - i - LTurningCenterToFront, -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                AddSettingsPoint(pline, vp, nx2 - i, oy2 - i - (LTurningCenterToFront + L3), 1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                AddCircularSettingsPointPath(pline, vp, 270, 360, 10,
                    nx2 - i - 0.5,
                    ny2 - i - 0.5,
                    0.5);
                #endregion
                #region ステアリングが右いっぱいの時、一定距離円で機体が回る状態から外側に外れる大きさ
                // Pair on the top row: L4 left of the corner, then back to L2 from the right edge.
                AddSettingsPoint(pline, vp, nx2 - (i + L4), ny2 - i, -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                AddSettingsPoint(pline, vp, ox2 - L2, ny2 - i, 1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                #endregion
                #region 右上旋回部
                // Approach pair on the top row, measured in from the left edge by the front reach,
                // plus i for the ring.
                AddSettingsPoint(pline, vp, ox1 + i + LTurningCenterToFront, ny2 - i, -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                AddSettingsPoint(pline, vp, ox1 + i + (LTurningCenterToFront + L3), ny2 - i, 1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                AddCircularSettingsPointPath(pline, vp, 0, 90, 10,
                    nx1 + i + 0.5,
                    ny2 - i - 0.5,
                    0.5);
                #endregion
                #region ステアリングが右いっぱいの時、一定距離円で機体が回る状態から外側に外れる大きさ
                // Pair on the left lane: L4 below the corner, then back to L2 below the top edge.
                AddSettingsPoint(pline, vp, nx1 + i, ny2 - (i + L4), -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                AddSettingsPoint(pline, vp, nx1 + i, oy2 - L2, 1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                #endregion

                // All but the last lap turn onto the bottom row one lane higher, which moves the
                // next lap one ring inward.
                if (i < lCount - 1)
                {
                    #region 左上旋回部
                    // Approach pair on the left lane. The first point sits at the front reach
                    // above the bottom edge, and the second adds i + 1 and L3 to that.
                    AddSettingsPoint(pline, vp, nx1 + i, oy1 + LTurningCenterToFront, -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                    AddSettingsPoint(pline, vp, nx1 + i, oy1 + (i + 1) + (LTurningCenterToFront + L3), 1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                    AddCircularSettingsPointPath(pline, vp, +90, 180, 10,
                        nx1 + i + 0.5,
                        ny1 + (i + 1) + 0.5,
                        0.5);
                    #endregion
                    #region ステアリングが右いっぱいの時、一定距離円で機体が回る状態から外側に外れる大きさ
                    // Pair on the raised bottom row: L4 right of the corner, then back to L2 from
                    // the left edge.
                    AddSettingsPoint(pline, vp, nx1 + i + L4, ny1 + (i + 1), -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                    AddSettingsPoint(pline, vp, ox1 + L2, ny1 + (i + 1), 1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                    #endregion
                }
                else
                {
                    #region ステアリングが右いっぱいの時、一定距離円で機体が回る状態から外側に外れる大きさ
                    // The last lap ends on its left lane at the front reach above the bottom edge,
                    // flagged 0.
                    AddSettingsPoint(pline, vp, nx1 + i, oy1 + LTurningCenterToFront, 0, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                    #endregion
                }
            }
            #endregion

            // Same name pattern as CreatePath: the field name, a fixed suffix and today's short
            // date.
            pmod.Name = field.Name + " 自動作業経路 : " + DateTimeProxy.Now.ToShortDateString();
            // nowMode is passed by name here; CreatePath passes the same true value positionally.
            return new RefLineItem(pmod,
                field.ConnectUsername, field.SessionId, "", MinWorkWidth, nowMode: true)
            {
                FieldItemKey = field.ModuleKey,
                FieldName = field.Name,
                Name = pmod.Name,
                RefLineType = RefLineItem.RefLineTypeEnum.Path,
                RefLineStartIndex = 0,
                RefLineEndIndex = pline.Count - 1
            };

        }

        /// <summary>
        /// 耕起の自動作業経路を作成します。
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public RefLineItem CreatePathForTillingNew(FieldItem field)
        {
            // The checks and width fitting match CreatePathForTilling, with an extra zero-area
            // test and a headland count that also considers the turning radius.
            if (field is null)
            {
                throw new ArgumentNullException();
            }

            if (field.ItemStatus != ItemStatusEnum.Loaded || field.Module is null || field.Module.Shape is null)
            {
                return null;
            }

            Polygon poly = field.Module.Shape as Polygon;

            // A boundary whose signed area is exactly zero, such as a degenerate polygon, gives
            // null before any sizing.
            if (Math.Sign(poly.AreaXY) is 0)
            {
                return null;
            }

            var maxLength = new Vector3(0, 0, 0);
            for (int i = 0; i < poly.Count; i++)
            {
                var p = poly[i];
                var d = poly[(i + 1) % poly.Count].UtmPoint - p.UtmPoint;

                if (d.L > maxLength.L)
                {
                    maxLength = d;
                }
            }

            #region 境界情報をマップ座標でセットアップ
            var refPoint = poly.RefPoint.UtmPoint;
            // Heading kept within one turn as in the other methods.
            var refDirection = poly.RefDirection % 360;

            var m = Matrix3.RotateAroundAxisZ(-1 * refDirection * UnitConvert.DegToRad);
            var vp = new VectorizedPolygon(poly, refPoint, m, false);

            var size = vp.Max - vp.Min;
            if (MaxWorkWidth <= 0)
            {
                return null;
            }
            bool eraseMargin;
            var margin = MaxWorkWidth + Margin;
            if (size.X < margin)
            {
                eraseMargin = false;
                return null;
            }

            // Same reduction and pass fitting as in CreatePath.
            size = size - new Vector3(Margin * 2, Margin * 2, 0) - new Vector3(MaxWorkWidth, MaxWorkWidth, 0);
            int turnCount = (int)Math.Ceiling(size.X / MaxWorkWidth);
            if (turnCount == 0)
            {
                WorkWidth = MaxWorkWidth;
            }
            else
            {
                WorkWidth = size.X / turnCount;
            }
            turnCount++;

            if (MinWorkWidth < WorkWidth)
            {
                eraseMargin = true;
            }
            else
            {
                WorkWidth = MaxWorkWidth;
                eraseMargin = false;
            }

            // Margin widened so the evened passes stay centred.
            var margin2 = new Vector3(Margin + (MaxWorkWidth - WorkWidth) / 2, Margin + (MaxWorkWidth - WorkWidth) / 2, 0);
            size = vp.Max - vp.Min - margin2 * 2;

            #region 境界ポリゴンの修正

            var p00 = vp.Min + margin2;
            var p10 = vp.Max - margin2;

            var m2 = Matrix3.RotateAroundAxisZ(refDirection * UnitConvert.DegToRad);

            var ExtendedPoints = new Vector3[]
            {
                new Vector3(p00.X, p00.Y, 0),
                new Vector3(p00.X, p10.Y, 0),
                new Vector3(p10.X, p10.Y, 0),
                new Vector3(p10.X, p00.Y, 0),
            };

            Polygon amt = new Polygon();
            for (int i = 0; i < 4; i++)
            {
                amt.AddNew(UtmPoint.Zero);
            }
            for (int i = 0; i < 4; i++)
            {
                amt[i].UtmPoint = refPoint + m2 * ExtendedPoints[i];
            }

            amt.RefPoint.UtmPoint = poly[0].UtmPoint;
            amt.RefDirection = refDirection;
            #endregion
            #endregion
            #region 境界情報をマップ座標でセットアップ（適用）
            var Lx = size.X / WorkWidth;
            var Ly = size.Y / WorkWidth;

            _ = Lx % 1;
            _ = Ly % 1;

            var TurningCenterToFrontAxle = WheelBase + FrontOverhang;
            var turningCenterToRearAxle = Math.Max(RearOverhang, RearImplementLength);
            var rearTireOffset = RearTireSize / 2;
            var turningDistanceFromFront = (TurningCenterToFrontAxle + turningCenterToRearAxle);
            // The turning length is the larger of the full vehicle length and MinTurningRadius, so
            // a wide-turning vehicle gets more headland laps. A radius of 6 with WorkWidth 1.889
            // gives ceil(3.18) = 4 laps.
            var MinTurningDiameter = Math.Max(turningDistanceFromFront, MinTurningRadius);
            var lCount = (int)Math.Max(2, Math.Ceiling(MinTurningDiameter / WorkWidth));

            // Both directions must hold twice that many lanes, or null is returned.
            if (Lx < (lCount * 2) || Ly < (lCount * 2))
            {
                return null;
            }

            var pline = new Polyline(AutoDrivePathNumericAttributeInfo.NumericAttriuteSettings)
            {
                RefDirection = refDirection
            };

            var pmod = new GeoInfoModule(pline);
            var LTurningCenterToFront = TurningCenterToFrontAxle / WorkWidth;
            var L2 = turningCenterToRearAxle / WorkWidth;
            var L3 = rearTireOffset / WorkWidth;
            var L4 = turningDistanceFromFront / WorkWidth;
            // 基準を左下とした左上座標
            var ox1 = 0;
            var ox2 = Lx;
            var oy1 = 0;
            var oy2 = Ly;
            var nx1 = ox1 + 0.5;
            var nx2 = Lx - 0.5;
            var ny1 = oy1 + 0.5;
            var ny2 = Ly - 0.5;

            #endregion

            #region solve_2
            // Same fixed threshold of more than 6 passes as in CreatePathForTilling.
            if (6 < (turnCount - 0))
            {
                for (int i = 0; i < (turnCount - lCount * 2); i++)
                {
                    if (i % 2 == 0)
                    {
                        #region add working path
                        // An upward pass from lCount plus half the rear tyre above the bottom to
                        // L2 past the top headland line.
                        AddSettingsPoint(pline, vp, nx2 - (lCount + i), oy1 + lCount + L3,
                             1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                        AddSettingsPoint(pline, vp, nx2 - (lCount + i), oy2 - lCount + L2,
                            +1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

                        // All but the last even pass change lanes with the half circle alone,
                        // without the extra pair on the next lane that CreatePathForTilling adds.
                        if (i < (turnCount - lCount * 2 - 1))
                        {
                            // move to right.
                            AddCircularSettingsPointPath(pline, vp, -90, +90, 20,
                                nx2 - (lCount + i + 0.5),
                                oy2 - (lCount - L2),
                                0.5);
                        }
                        else
                        {
                            // easier.
                            AddCircularSettingsPointPath(pline, vp, -90, 0, 10,
                                nx2 - (lCount + i + 0.5),
                                oy2 - (lCount - L2),
                                0.5);

                            // The last even pass crosses along the top to the leftmost lane and
                            // down to the bottom row. It adds no bottom-row points after the arcs.
                            AddCircularSettingsPointPath(pline, vp, 0, +90, 10,
                                nx1 + 0.5,
                                oy2 - (lCount - L2),
                                0.5);

                            // Quarter arc one lane above the bottom edge, turning onto the bottom
                            // row.
                            AddCircularSettingsPointPath(pline, vp, 90, 180, 10,
                                nx1 + 0.5,
                                oy1 + 1,
                                0.5);
                        }
                        #endregion add working path
                    }
                    else
                    {
                        #region add working path
                        // Start of a downward pass. Its third flag is 0, while the end point and
                        // the upward starts use 1.
                        AddSettingsPoint(pline, vp, nx2 - (lCount + i), oy2 - lCount - L3,
                               1, 1, 0, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                        AddSettingsPoint(pline, vp, nx2 - (lCount + i), oy1 + lCount - L2,
                             1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

                        // All but the last odd pass change lanes at the bottom with a half circle.
                        if (i < (turnCount - lCount * 2 - 1))
                        {
                            // move to left.
                            AddCircularSettingsPointPath(pline, vp, 270, +90, 20,
                                nx2 - (lCount + i) - 0.5,
                                oy1 + (lCount - L2),
                                0.5);
                        }
                        else
                        {
                            // easier.
                            AddCircularSettingsPointPath(pline, vp, 90, 180, 10,
                                nx2 - (lCount + i) + 0.5,
                                oy1 + 1,
                                0.5);
                        }
                        #endregion
                    }
                }
            }
            #endregion
            #region solve_1
            // Headland laps add one point before each corner and one after it, with no ±1 back-up
            // pairs.
            for (int i = 0; i < lCount; i++)
            {
                #region 左端旋回部
                // Approach point on the bottom row, the front reach plus half a tyre short of ring
                // i's right edge.
                AddSettingsPoint(pline, vp, ox2 - (i + LTurningCenterToFront + L3), ny1 + i, 1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                AddCircularSettingsPointPath(pline, vp, 180, 270, 10,
                    nx2 - i - 0.5,
                    ny1 + i + 0.5,
                    0.5);
                // Exit point on the right lane, L2 above the bottom edge.
                AddSettingsPoint(pline, vp, nx2 - i, oy1 + L2, 1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                #endregion
                #region 右下旋回部
                // Corner at the top of the right lane, half a lane in from lane nx2 - i and row
                // ny2 - i.
                AddCircularSettingsPointPath(pline, vp, 270, 360, 10,
                    nx2 - i - 0.5,
                    ny2 - i - 0.5,
                    0.5);
                // Exit point on the top row, L2 from the right edge.
                AddSettingsPoint(pline, vp, ox2 - L2, ny2 - i, 1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                #endregion
                #region 右上旋回部
                // Corner at the top of the left lane.
                AddCircularSettingsPointPath(pline, vp, 0, 90, 10,
                    nx1 + i + 0.5,
                    ny2 - i - 0.5,
                    0.5);
                // Exit point on the left lane, L2 below the top edge.
                AddSettingsPoint(pline, vp, nx1 + i, oy2 - L2, 1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                #endregion

                // All but the last lap turn onto the bottom row one lane higher, which moves the
                // next lap inward.
                if (i < lCount - 1)
                {
                    #region 左上旋回部
                    AddCircularSettingsPointPath(pline, vp, +90, 180, 10,
                        nx1 + i + 0.5,
                        ny1 + (i + 1) + 0.5,
                        0.5);
                    // Exit point on the raised bottom row, L2 from the left edge.
                    AddSettingsPoint(pline, vp, ox1 + L2, ny1 + (i + 1), 1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                    #endregion
                }
                else
                {
                    // The last lap ends on its left lane at the front reach above the bottom edge,
                    // flagged 0.
                    AddSettingsPoint(pline, vp, nx1 + i, oy1 + LTurningCenterToFront, 0, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                }
            }
            #endregion

            pmod.Name = field.Name + " 自動作業経路 : " + DateTimeProxy.Now.ToShortDateString();
            return new RefLineItem(pmod,
                field.ConnectUsername, field.SessionId, "", MinWorkWidth, nowMode: true)
            {
                FieldItemKey = field.ModuleKey,
                FieldName = field.Name,
                Name = pmod.Name,
                RefLineType = RefLineItem.RefLineTypeEnum.Path,
                RefLineStartIndex = 0,
                RefLineEndIndex = pline.Count - 1
            };

        }

        /// <summary>
        /// Builds a new field whose boundary is the original polygon offset by size, copying the
        /// source field's ownership and behaviour settings. It uses the same null and load checks
        /// as the path methods but does not touch WorkWidth.
        /// </summary>
        public FieldItem CreateReducedField(FieldItem field, double size)
        {
            if (field is null)
            {
                throw new ArgumentNullException();
            }

            // An unloaded field, or one without a module or shape, gives null.
            if (field.ItemStatus is not ItemStatusEnum.Loaded
                || field.Module is null
                || field.Module.Shape is null)
            {
                return null;
            }

            var poly = field.Module.Shape as Polygon;

            // An area of exactly zero gives null. Testing the absolute value gives the same result
            // as the sign test in CreatePathForTillingNew.
            if (Math.Abs(poly.AreaXY) == 0)
            {
                return null;
            }

            // Built from the polygon alone, without the rotation that the path methods use.
            VectorizedPolygon vp = new(poly, false);
            // The offset is always -|size|, so 2 and -2 both give an offset of -2. Which way that
            // moves the edges is decided by GetOffsetPolygon.
            var voffsetPolygon = vp.GetOffsetPolygon(-1 * Math.Abs(size));
            // The offset outline becomes a new polygon and is wrapped as a module for the new
            // field.
            var offsetPolygon = voffsetPolygon.CreatePolygon();
            var polygon = new GeoInfoModule(offsetPolygon);

            // Reuses the path-name suffix with today's date.
            polygon.Name = field.Name + " 自動作業経路 : " + DateTimeProxy.Now.ToShortDateString();
            // The copy keeps the source field's user, session, storage and sync behaviour, and
            // demo flag.
            return new FieldItem(
                polygon,
                field.ConnectUsername, field.SessionId,
                field.BehaviorOnSaveToStorage, field.BehaviorOnSyncConnect,
                field.ForDemo)
            {
                Name = polygon.Name,
            };
        }
        /// <summary>
        /// Builds a path that pairs a lane in the left half with a lane in the right half: up one
        /// lane, across the top, down the other, with fixed-radius arcs. Validation and width
        /// fitting match the other methods.
        /// </summary>
        public RefLineItem CreatePathForPowerHallow(FieldItem field)
        {
            if (field is null)
            {
                throw new ArgumentNullException();
            }

            // Only a loaded field with a shape can be planned; otherwise the result is null.
            if (field.ItemStatus != ItemStatusEnum.Loaded || field.Module is null || field.Module.Shape is null)
            {
                return null;
            }

            Polygon poly = field.Module.Shape as Polygon;

            #region 境界情報をマップ座標でセットアップ
            var refPoint = poly.RefPoint.UtmPoint;
            var refDirection = poly.RefDirection % 360;

            var m = Matrix3.RotateAroundAxisZ(-1 * refDirection * UnitConvert.DegToRad);
            var vp = new VectorizedPolygon(poly, refPoint, m, false);

            // Bounding box in the rotated frame, as in CreatePath.
            var size = vp.Max - vp.Min;
            if (MaxWorkWidth <= 0)
            {
                return null;
            }
            bool eraseMargin;
            var margin = MaxWorkWidth + Margin;
            if (size.X < margin)
            {
                eraseMargin = false;
                return null;
            }

            // Same reduction and pass fitting as in CreatePath.
            size = size - new Vector3(Margin * 2, Margin * 2, 0) - new Vector3(MaxWorkWidth, MaxWorkWidth, 0);
            int turnCount = (int)Math.Ceiling(size.X / MaxWorkWidth);
            if (turnCount == 0)
            {
                WorkWidth = MaxWorkWidth;
            }
            else
            {
                WorkWidth = size.X / turnCount;
            }
            turnCount++;

            if (MinWorkWidth < WorkWidth)
            {
                eraseMargin = true;
            }
            else
            {
                WorkWidth = MaxWorkWidth;
                eraseMargin = false;
            }

            // Margin widened so the evened passes stay centred.
            var margin2 = new Vector3(Margin + (MaxWorkWidth - WorkWidth) / 2, Margin + (MaxWorkWidth - WorkWidth) / 2, 0);
            size = vp.Max - vp.Min - margin2 * 2;

            #region 境界ポリゴンの修正

            var p00 = vp.Min + margin2;
            var p10 = vp.Max - margin2;

            var m2 = Matrix3.RotateAroundAxisZ(refDirection * UnitConvert.DegToRad);

            var ExtendedPoints = new Vector3[]
            {
                new Vector3(p00.X, p00.Y, 0),
                new Vector3(p00.X, p10.Y, 0),
                new Vector3(p10.X, p10.Y, 0),
                new Vector3(p10.X, p00.Y, 0),
            };

            Polygon amt = new Polygon();
            for (int i = 0; i < 4; i++)
            {
                amt.AddNew(UtmPoint.Zero);
            }
            for (int i = 0; i < 4; i++)
            {
                amt[i].UtmPoint = refPoint + m2 * ExtendedPoints[i];
            }

            amt.RefPoint.UtmPoint = poly[0].UtmPoint;
            amt.RefDirection = refDirection;
            #endregion
            #endregion

            #region 境界情報をマップ座標でセットアップ（適用）
            // Field size in lanes. Unlike the headland generators, no minimum-lane check follows
            // before points are built.
            var Lx = size.X / WorkWidth;
            var Ly = size.Y / WorkWidth;

            _ = Lx % 1;
            _ = Ly % 1;

            // Vehicle lengths, as in the other methods; they shift where working starts and stops
            // near each turn.
            var TurningCenterToFrontAxle = WheelBase + FrontOverhang;
            var turningCenterToRearAxle = Math.Max(RearOverhang, RearImplementLength);
            var rearTireOffset = RearTireSize / 2;
            var turningDistanceFromFront = (TurningCenterToFrontAxle + turningCenterToRearAxle);

            var pline = new Polyline(AutoDrivePathNumericAttributeInfo.NumericAttriuteSettings)
            {
                RefDirection = refDirection
            };

            var pmod = new GeoInfoModule(pline);
            // Lengths converted to lanes to match the coordinate units.
            var LTurningCenterToFront = TurningCenterToFrontAxle / WorkWidth;
            var L2 = turningCenterToRearAxle / WorkWidth;
            var L3 = rearTireOffset / WorkWidth;
            var L4 = turningDistanceFromFront / WorkWidth;

            // 基準を左下とした左上座標
            var ox1 = 0;
            var oy1 = 0;
            // Lane centre lines half a lane inside the box edges.
            var nx1 = ox1 + 0.5;
            var nx2 = Lx - 0.5;
            var ny1 = oy1 + 0.5;
            var ny2 = Ly - 0.5;

            // Passed unchanged to every arc call in this method.
            var workStart = 0;
            // Lanes are handled in pairs: workIteration pairs, plus one odd lane when power is 1.
            // Example: 10 passes give 5 pairs, with lane i paired to lane i + 5; 11 passes give 5
            // pairs and power 1.
            var workIteration = turnCount / 2;
            var power = turnCount % 2;
            // Turns use a fixed radius of 1.5 lanes, not MinTurningRadius, so each quarter arc
            // moves 1.5 lanes across and 1.5 along.
            const double turnRadius = 1.5;
            #endregion

            #region Start pass on bottom edge 
            // Each iteration runs up the right-half lane of pair i and down its left-half lane nx1
            // + i.
            for (int i = 0; i < workIteration; i++)
            {
                // The first pair starts on the bottom edge of its right lane, flagged as Turning.
                if (i == 0)
                {
                    AddSettingsPoint(pline, vp, nx1 + power + workIteration, oy1, +1, 0, 0, 0, AutoDrivePathCreator.DrivingModeEnum.Turning);
                }
                else
                {
                    // Later pairs enter their right lane from the bottom with a quarter arc
                    // centred 1.5 lanes left of that lane and 1.5 above the bottom lane centre.
                    AddCircularSettingsPointPath(pline, vp, -180, -90, 20,
                            nx1 + i + power + workIteration - turnRadius,
                            ny1 + turnRadius,
                            turnRadius, 1, workStart, 0);
                }
                // Working starts once the arc, the rear reach and the full length have cleared the
                // bottom: ny1 + 1.5 + L2 + L4.
                AddSettingsPoint(pline, vp, nx1 + i + power + workIteration, ny1 + turnRadius + L2 + L4,
                        +1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                // Working stops at the front reach before the top arc; from this point the mode is
                // Turning.
                AddSettingsPoint(pline, vp, nx1 + i + power + workIteration, ny2 - turnRadius - LTurningCenterToFront,
                        +1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Turning);

                // The top turn is two quarter arcs, one beside the right lane and one beside the
                // left lane nx1 + i, both 1.5 lanes below the top lane centre. The two lanes are
                // workIteration + power apart, so the turn crosses 5 lanes in the 10-pass example.
                AddCircularSettingsPointPath(pline, vp, -90, 0, 20,
                    nx1 + i + power + workIteration - turnRadius,
                    ny2 - turnRadius,
                    turnRadius, 1, workStart, 0);

                AddCircularSettingsPointPath(pline, vp, -0, 90, 20,
                    nx1 + i + turnRadius,
                    ny2 - turnRadius,
                    turnRadius, 1, workStart, 0);

                // On the way down, working starts L2 + L4 below the top arc.
                AddSettingsPoint(pline, vp, nx1 + i, ny2 - turnRadius - L2 - L4,
                    +1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                // Working stops at the front reach above the bottom arc.
                AddSettingsPoint(pline, vp, nx1 + i, ny1 + turnRadius + LTurningCenterToFront,
                    +1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Turning);

                // The bottom arc toward the next pair follows every pair but the last. After the
                // last pair it is added only when an odd lane remains.
                if (i == workIteration - 1)
                {
                    if (power > 0)
                    {
                        AddCircularSettingsPointPath(pline, vp, 90, 180, 20,
                            nx1 + i + turnRadius,
                            ny1 + turnRadius,
                            turnRadius, 1, workStart, 0);
                    }
                }
                else
                {
                    AddCircularSettingsPointPath(pline, vp, 90, 180, 20,
                        nx1 + i + turnRadius,
                        ny1 + turnRadius,
                        turnRadius, 1, workStart, 0);
                }
            }

            // With an odd pass count, one more loop goes up the rightmost lane nx2 and comes down
            // the leftover lane nx1 + workIteration.
            if (power > 0)
            {
                AddCircularSettingsPointPath(pline, vp, -180, -90, 20,
                    nx2 - turnRadius,
                    ny1 + turnRadius,
                    turnRadius, 1, workStart, 0);

                AddSettingsPoint(pline, vp, nx2, ny1 + turnRadius + L2 + L4,
                        +1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

                AddSettingsPoint(pline, vp, nx2, ny2 - turnRadius - LTurningCenterToFront,
                        +1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Turning);

                AddCircularSettingsPointPath(pline, vp, -90, 0, 20,
                    nx2 - turnRadius,
                    ny2 - turnRadius,
                    turnRadius, 1, workStart, 0);

                AddCircularSettingsPointPath(pline, vp, -0, 90, 20,
                    nx1 + workIteration + turnRadius,
                    ny2 - turnRadius,
                    turnRadius, 1, workStart, 0);

                AddSettingsPoint(pline, vp, nx1 + workIteration, ny2 - turnRadius - L2 - L4,
                    +1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                AddSettingsPoint(pline, vp, nx1 + workIteration, ny1 + turnRadius + LTurningCenterToFront,
                    +1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Turning);
            }
            #endregion

            // This path gets a fixed name with the date in Caption, and is created with nowMode
            // false, unlike the other generators.
            pmod.Name = "往復自動作業経路";
            pmod.Caption = DateTimeProxy.Now.ToShortDateString();
            return new RefLineItem(pmod,
                field.ConnectUsername, field.SessionId, "", MinWorkWidth, nowMode: false)
            {
                FieldItemKey = field.ModuleKey,
                FieldName = field.Name,
                Name = pmod.Name,
                RefLineType = RefLineItem.RefLineTypeEnum.Path,
                RefLineStartIndex = 0,
                RefLineEndIndex = pline.Count - 1
            };
        }

        /// <summary>
        /// Uses the same lane pairing as CreatePathForPowerHallow, but each pair re-enters through
        /// a point on the bottom row, and the odd-lane loop has no working points on the way up.
        /// Validation and width fitting match the other methods.
        /// </summary>
        public RefLineItem CreatePathForSlurrySpreading(FieldItem field)
        {
            if (field is null)
            {
                throw new ArgumentNullException();
            }

            // Only a loaded field with a shape can be planned; otherwise the result is null.
            if (field.ItemStatus != ItemStatusEnum.Loaded || field.Module is null || field.Module.Shape is null)
            {
                return null;
            }

            Polygon poly = field.Module.Shape as Polygon;

            #region 境界情報をマップ座標でセットアップ
            var refPoint = poly.RefPoint.UtmPoint;
            var refDirection = poly.RefDirection % 360;

            var m = Matrix3.RotateAroundAxisZ(-1 * refDirection * UnitConvert.DegToRad);
            var vp = new VectorizedPolygon(poly, refPoint, m, false);

            // Bounding box in the rotated frame, as in CreatePath.
            var size = vp.Max - vp.Min;
            if (MaxWorkWidth <= 0)
            {
                return null;
            }
            bool eraseMargin;
            var margin = MaxWorkWidth + Margin;
            if (size.X < margin)
            {
                eraseMargin = false;
                return null;
            }

            // Same reduction and pass fitting as in CreatePath.
            size = size - new Vector3(Margin * 2, Margin * 2, 0) - new Vector3(MaxWorkWidth, MaxWorkWidth, 0);
            int turnCount = (int)Math.Ceiling(size.X / MaxWorkWidth);
            if (turnCount == 0)
            {
                WorkWidth = MaxWorkWidth;
            }
            else
            {
                WorkWidth = size.X / turnCount;
            }
            turnCount++;

            if (MinWorkWidth < WorkWidth)
            {
                eraseMargin = true;
            }
            else
            {
                WorkWidth = MaxWorkWidth;
                eraseMargin = false;
            }

            // Margin widened so the evened passes stay centred.
            var margin2 = new Vector3(Margin + (MaxWorkWidth - WorkWidth) / 2, Margin + (MaxWorkWidth - WorkWidth) / 2, 0);
            size = vp.Max - vp.Min - margin2 * 2;

            #region 境界ポリゴンの修正

            var p00 = vp.Min + margin2;
            var p10 = vp.Max - margin2;

            var m2 = Matrix3.RotateAroundAxisZ(refDirection * UnitConvert.DegToRad);

            var ExtendedPoints = new Vector3[]
            {
                new Vector3(p00.X, p00.Y, 0),
                new Vector3(p00.X, p10.Y, 0),
                new Vector3(p10.X, p10.Y, 0),
                new Vector3(p10.X, p00.Y, 0),
            };

            Polygon amt = new Polygon();
            for (int i = 0; i < 4; i++)
            {
                amt.AddNew(UtmPoint.Zero);
            }
            for (int i = 0; i < 4; i++)
            {
                amt[i].UtmPoint = refPoint + m2 * ExtendedPoints[i];
            }

            amt.RefPoint.UtmPoint = poly[0].UtmPoint;
            amt.RefDirection = refDirection;
            #endregion
            #endregion

            #region 境界情報をマップ座標でセットアップ（適用）
            // Field size in lanes. As in CreatePathForPowerHallow, no minimum-lane check follows.
            var Lx = size.X / WorkWidth;
            var Ly = size.Y / WorkWidth;

            _ = Lx % 1;
            _ = Ly % 1;

            var TurningCenterToFrontAxle = WheelBase + FrontOverhang;
            var turningCenterToRearAxle = Math.Max(RearOverhang, RearImplementLength);
            var rearTireOffset = RearTireSize / 2;
            var turningDistanceFromFront = (TurningCenterToFrontAxle + turningCenterToRearAxle);

            var pline = new Polyline(AutoDrivePathNumericAttributeInfo.NumericAttriuteSettings)
            {
                RefDirection = refDirection
            };

            var pmod = new GeoInfoModule(pline);
            var LTurningCenterToFront = TurningCenterToFrontAxle / WorkWidth;
            var L2 = turningCenterToRearAxle / WorkWidth;
            var L3 = rearTireOffset / WorkWidth;
            var L4 = turningDistanceFromFront / WorkWidth;

            // 基準を左下とした左上座標
            var ox1 = 0;
            var oy1 = 0;
            var nx1 = ox1 + 0.5;
            var nx2 = Lx - 0.5;
            var ny1 = oy1 + 0.5;
            var ny2 = Ly - 0.5;

            var workStart = 0;
            // Same pairing as in CreatePathForPowerHallow: 10 passes give 5 pairs and power 0.
            var workIteration = turnCount / 2;
            var power = turnCount % 2;
            // Fixed turn radius of 1.5 lanes for every arc.
            const double turnRadius = 1.5;
            #endregion

            #region Start pass on bottom edge 
            for (int i = 0; i < workIteration; i++)
            {
                if (i == 0)
                {
                    // The first pair starts on the bottom row, L2 in from the left edge.
                    AddSettingsPoint(pline, vp, ox1 + L2, ny1, +1, 0, 0, 0, AutoDrivePathCreator.DrivingModeEnum.Turning);
                }
                else
                {
                    // Later pairs pass through the point halfway between ox1 + i and the next
                    // right lane, with the last flag set to 1. Example: i 1, workIteration 5,
                    // power 0 gives (0 + 1 + 0.5 + 1 + 5) / 2 = 3.75.
                    AddSettingsPoint(pline, vp, (ox1 + i + (nx1 + i + power + workIteration)) / 2, ny1,
                            +1, 0, 0, 1, AutoDrivePathCreator.DrivingModeEnum.Turning);
                }

                // Every pair, including the first, turns up into its right lane with a quarter arc
                // from the bottom row.
                AddCircularSettingsPointPath(pline, vp, -180, -90, 20,
                    nx1 + i + power + workIteration - turnRadius,
                    ny1 + turnRadius,
                    turnRadius, 1, workStart, 0);

                // Working from the arc plus rear reach plus full length above the bottom, to the
                // front reach below the top arc.
                AddSettingsPoint(pline, vp, nx1 + i + power + workIteration, ny1 + turnRadius + L2 + L4,
                        +1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                AddSettingsPoint(pline, vp, nx1 + i + power + workIteration, ny2 - turnRadius - LTurningCenterToFront,
                        +1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Turning);

                // Two quarter arcs across the top, one beside each lane of the pair.
                AddCircularSettingsPointPath(pline, vp, -90, 0, 20,
                    nx1 + i + power + workIteration - turnRadius,
                    ny2 - turnRadius,
                    turnRadius, 1, workStart, 0);

                AddCircularSettingsPointPath(pline, vp, -0, 90, 20,
                    nx1 + i + turnRadius,
                    ny2 - turnRadius,
                    turnRadius, 1, workStart, 0);

                // Working down the left lane between the same clearances, measured from the top
                // and then the bottom arcs.
                AddSettingsPoint(pline, vp, nx1 + i, ny2 - turnRadius - L2 - L4,
                    +1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                AddSettingsPoint(pline, vp, nx1 + i, ny1 + turnRadius + LTurningCenterToFront,
                    +1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Turning);

                // The bottom arc follows every pair including the last, unlike
                // CreatePathForPowerHallow.
                AddCircularSettingsPointPath(pline, vp, 90, 180, 20,
                    nx1 + i + turnRadius,
                    ny1 + turnRadius,
                    turnRadius, 1, workStart, 0);
            }

            // With an odd pass count, arcs carry the vehicle up to and across the top from the
            // rightmost lane, and working points are added only on the way down the leftover lane
            // nx1 + workIteration.
            if (power > 0)
            {
                AddCircularSettingsPointPath(pline, vp, -180, -90, 20,
                    nx2 - turnRadius,
                    ny1 + turnRadius,
                    turnRadius, 1, workStart, 0);

                AddCircularSettingsPointPath(pline, vp, -90, 0, 20,
                    nx2 - turnRadius,
                    ny2 - turnRadius,
                    turnRadius, 1, workStart, 0);

                AddCircularSettingsPointPath(pline, vp, -0, 90, 20,
                    nx1 + workIteration + turnRadius,
                    ny2 - turnRadius,
                    turnRadius, 1, workStart, 0);

                AddSettingsPoint(pline, vp, nx1 + workIteration, ny2 - turnRadius - L2 - L4,
                    +1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                AddSettingsPoint(pline, vp, nx1 + workIteration, ny1 + turnRadius + LTurningCenterToFront,
                    +1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Turning);
            }
            #endregion

            // The name uses the field name, a different fixed suffix and today's short date.
            pmod.Name = field.Name + " 堆肥自動作業経路 : " + DateTimeProxy.Now.ToShortDateString();
            return new RefLineItem(pmod,
field.ConnectUsername, field.SessionId, "", MinWorkWidth, nowMode: true)
            {
                FieldItemKey = field.ModuleKey,
                FieldName = field.Name,
                Name = pmod.Name,
                RefLineType = RefLineItem.RefLineTypeEnum.Path,
                RefLineStartIndex = 0,
                RefLineEndIndex = pline.Count - 1
            };
        }

        /// <summary>
        /// A tilling path that joins inner lanes with T-turns and rounds headland corners with the
        /// minimum turning radius. Validation and width fitting match the other methods.
        /// </summary>
        public RefLineItem CreatePathForTillingKRobot(FieldItem field)
        {
            if (field is null)
            {
                throw new ArgumentNullException();
            }

            // Only a loaded field with a shape can be planned; otherwise the result is null.
            if (field.ItemStatus != ItemStatusEnum.Loaded || field.Module is null || field.Module.Shape is null)
            {
                return null;
            }

            Polygon poly = field.Module.Shape as Polygon;

            #region 境界情報をマップ座標でセットアップ
            var refPoint = poly.RefPoint.UtmPoint;
            var refDirection = poly.RefDirection % 360;

            var m = Matrix3.RotateAroundAxisZ(-1 * refDirection * UnitConvert.DegToRad);
            var vp = new VectorizedPolygon(poly, refPoint, m, false);

            // Bounding box in the rotated frame, as in CreatePath.
            var size = vp.Max - vp.Min;
            if (MaxWorkWidth <= 0)
            {
                return null;
            }
            bool eraseMargin;
            var margin = MaxWorkWidth + Margin;
            if (size.X < margin)
            {
                eraseMargin = false;
                return null;
            }

            // Same reduction and pass fitting as in CreatePath.
            size = size - new Vector3(Margin * 2, Margin * 2, 0) - new Vector3(MaxWorkWidth, MaxWorkWidth, 0);
            int turnCount = (int)Math.Ceiling(size.X / MaxWorkWidth);
            if (turnCount == 0)
            {
                WorkWidth = MaxWorkWidth;
            }
            else
            {
                WorkWidth = size.X / turnCount;
            }
            turnCount++;

            if (MinWorkWidth < WorkWidth)
            {
                eraseMargin = true;
            }
            else
            {
                WorkWidth = MaxWorkWidth;
                eraseMargin = false;
            }

            // Margin widened so the evened passes stay centred.
            var margin2 = new Vector3(Margin + (MaxWorkWidth - WorkWidth) / 2, Margin + (MaxWorkWidth - WorkWidth) / 2, 0);
            size = vp.Max - vp.Min - margin2 * 2;

            #region 境界ポリゴンの修正

            var p00 = vp.Min + margin2;
            var p10 = vp.Max - margin2;

            var m2 = Matrix3.RotateAroundAxisZ(refDirection * UnitConvert.DegToRad);

            var ExtendedPoints = new Vector3[]
            {
                new Vector3(p00.X, p00.Y, 0),
                new Vector3(p00.X, p10.Y, 0),
                new Vector3(p10.X, p10.Y, 0),
                new Vector3(p10.X, p00.Y, 0),
            };

            Polygon amt = new Polygon();
            for (int i = 0; i < 4; i++)
            {
                amt.AddNew(UtmPoint.Zero);
            }
            for (int i = 0; i < 4; i++)
            {
                amt[i].UtmPoint = refPoint + m2 * ExtendedPoints[i];
            }

            amt.RefPoint.UtmPoint = poly[0].UtmPoint;
            amt.RefDirection = refDirection;
            #endregion
            #endregion

            #region 境界情報をマップ座標でセットアップ（適用）
            var Lx = size.X / WorkWidth;
            var Ly = size.Y / WorkWidth;

            _ = Lx % 1;
            _ = Ly % 1;

            var TurningCenterToFrontAxle = WheelBase + FrontOverhang;
            var turningCenterToRearAxle = Math.Max(RearOverhang, RearImplementLength);
            var rearTireOffset = RearTireSize / 2;
            var turningDistanceFromFront = (TurningCenterToFrontAxle + turningCenterToRearAxle);
            // Laps needed is the larger of the vehicle-length count and a count derived from the
            // fixed 6.4 length. WorkWidth 1.889 gives ceil(3.39) = 4 against a lCount of 3, so
            // there are 4 laps.
            var lCount = (int)Math.Max(2, Math.Ceiling(turningDistanceFromFront / WorkWidth));
            var pCount = (int)Math.Max(2, Math.Ceiling(6.4 / WorkWidth));
            var turningCount = Math.Max(lCount, pCount);

            // Both directions must hold twice turningCount lanes; 4 laps need at least 8.
            if (Lx < (turningCount * 2) || Ly < (turningCount * 2))
            {
                return null;
            }

            var pline = new Polyline(AutoDrivePathNumericAttributeInfo.NumericAttriuteSettings)
            {
                RefDirection = refDirection
            };

            var pmod = new GeoInfoModule(pline);
            var LTurningCenterToFront = TurningCenterToFrontAxle / WorkWidth;
            var L2 = turningCenterToRearAxle / WorkWidth;
            var L3 = rearTireOffset / WorkWidth;
            var L4 = turningDistanceFromFront / WorkWidth;
            // L5 is the minimum turning radius in lanes, and the corner arcs below use it as their
            // radius. MinTurningRadius 6 with WorkWidth 1.889 gives about 3.18.
            var L5 = MinTurningRadius / WorkWidth;

            // 基準を左下とした左上座標
            var ox1 = 0;
            var ox2 = Lx;
            var oy1 = 0;
            var oy2 = Ly;
            var nx1 = ox1 + 0.5;
            var nx2 = Lx - 0.5;
            var ny1 = oy1 + 0.5;
            var ny2 = Ly - 0.5;
            #endregion

            #region Start pass on bottom edge 
            // Opening move on the first inner lane nx2 - turningCount: start L2 above the bottom,
            // go to turningCount (flagged -1), then return to L2.
            AddSettingsPoint(pline, vp, nx2 - turningCount, oy1 + L2,
                +1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

            AddSettingsPoint(pline, vp, nx2 - turningCount, oy1 + turningCount,
                -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

            AddSettingsPoint(pline, vp, nx2 - turningCount, oy1 + L2,
                +1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
            #endregion

            // Passed as 6.0 to every T-turn and arc-points call below.
            var maxwidth = 6.0;

            // Inner passes follow the same fixed threshold of more than 6 passes as the other
            // tilling methods.
            if (6 < (turnCount - 0))
            {
                // Inner lanes are walked from the right, starting just inside the turningCount
                // headland lanes.
                for (int i = 0; i < (turnCount - turningCount * 2); i++)
                {
                    if (i % 2 == 0)
                    {
                        #region add working path

                        // Upward pass: working from the bottom headland line, switching to Turning
                        // at L2 past the top headland line.
                        AddSettingsPoint(pline, vp, nx2 - (turningCount + i), oy1 + turningCount + L3,
                             1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                        AddSettingsPoint(pline, vp, nx2 - (turningCount + i), oy2 - turningCount + L2,
                            +1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Turning);

                        // The start and end of this pass give sp, its direction. pr2 and pr3 give
                        // the start and downward direction of the next lane.
                        var pr0 = GetPathPointVector(vp, nx2 - (turningCount + i), oy1 + turningCount + L3);
                        var pr1 = GetPathPointVector(vp, nx2 - (turningCount + i), oy2 - turningCount + L2);

                        var sp = pr1 - pr0;

                        var pr2 = GetPathPointVector(vp, nx2 - (turningCount + i + 1), oy2 - turningCount + L2);
                        var pr3 = GetPathPointVector(vp, nx2 - (turningCount + i + 1), oy1 + turningCount - L2);

                        var ep = pr3 - pr2;

                        var reverse = false;

                        // A T-turn from the end of this pass onto the next lane, sized by
                        // MinTurningRadius, replaces the half circle used by the other tilling
                        // methods.
                        AddTTurnSettingsPointPath(pline, vp, pr1, sp, pr2, ep, MinTurningRadius, maxwidth, 0, reverse);

                        // After the last even pass, the next lane is run down to the bottom row
                        // and the vehicle turns toward the left edge.
                        if (i >= (turnCount - turningCount * 2 - 1))
                        {
                            #region add arc(Left -> Diagonal ) and right
                            // Run the next lane down to L5 above the bottom lane centre, where a
                            // quarter arc of radius MinTurningRadius starts.
                            AddSettingsPoint(pline, vp, nx2 - (turningCount + i + 1), ny1 + L5, 1, 0, 1, 0,
                                AutoDrivePathCreator.DrivingModeEnum.Turning);

                            pr0 = pr2;
                            pr1 = GetPathPointVector(vp, nx2 - (turningCount + i + 1), ny1 + L5);
                            sp = pr1 - pr0;
                            pr2 = GetPathPointVector(vp, nx2 - (turningCount + i + 1) + L5, ny1);

                            var pr4 = GetPathPointVector(vp, ox2 - LTurningCenterToFront, ny1);

                            ep = pr4 - pr2;
                            reverse = true;
                            var reducePointNumber = true;
                            // The arc starts from pr1 in the direction of sp, with reverse and
                            // reducePointNumber both true.
                            AddArcSettingsPoints(pline, vp, MinTurningRadius, MinTurningRadius,
                                    maxwidth, 0, 1, 1, Math.PI / 2, 90,
                                    pr1, sp, reverse, reducePointNumber, AutoDrivePathCreator.DrivingModeEnum.Working, out var normal0, out var normal1);
                            // Then along the bottom row to L2 from the left edge, where the
                            // headland laps begin.
                            AddSettingsPoint(pline, vp, ox1 + L2, ny1, +1, 1, 1, 0,
                                AutoDrivePathCreator.DrivingModeEnum.Working);
                            #endregion
                        }
                        #endregion add working path
                    }
                    else
                    {
                        #region add working path

                        // Start of a downward pass, half a tyre below the top headland line.
                        AddSettingsPoint(pline, vp, nx2 - (turningCount + i), oy2 - turningCount - L3,
                            1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);

                        var pr0 = GetPathPointVector(vp, nx2 - (turningCount + i), oy2 - turningCount - L3);
                        var pr1 = GetPathPointVector(vp, nx2 - (turningCount + i), oy1 + turningCount - L2);

                        var sp = pr1 - pr0;

                        var reverse = false;
                        // All but the last odd pass switch to Turning at the bottom headland line
                        // and T-turn into the next lane, which runs upward.
                        if (i < (turnCount - turningCount * 2 - 1))
                        {
                            AddSettingsPoint(pline, vp, nx2 - (turningCount + i), oy1 + turningCount - L2,
                                1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Turning);

                            var pr2 = GetPathPointVector(vp, nx2 - (turningCount + i + 1), oy1 + turningCount - L2);
                            var pr3 = GetPathPointVector(vp, nx2 - (turningCount + i + 1), oy2 - turningCount + L2);
                            var ep = pr3 - pr2;

                            AddTTurnSettingsPointPath(pline, vp, pr1, sp, pr2, ep, MinTurningRadius, maxwidth, 0, reverse);
                        }
                        else
                        {
                            // For the last downward pass, the end point is flagged -1 when the
                            // room below the headland line, turningCount - L2 - 0.5, is less than
                            // L5, and +1 otherwise. Example: turningCount 4, L2 0.79 and L5 3.18
                            // give 2.71 < 3.18, so the flag is -1.
                            if (turningCount - L2 - 0.5 < L5)
                            {
                                AddSettingsPoint(pline, vp, nx2 - (turningCount + i), oy1 + turningCount - L2,
                                    -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                            }
                            else
                            {
                                AddSettingsPoint(pline, vp, nx2 - (turningCount + i), oy1 + turningCount - L2,
                                    +1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                            }

                            // easier.
                            AddSettingsPoint(pline, vp, nx2 - (turningCount + i), ny1 + L5,
                                +1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Turning);
                            // The arc starts on this lane at L5 above the bottom lane centre,
                            // heading along the pass direction sp.
                            var pr2 = GetPathPointVector(vp, nx2 - (turningCount + i), ny1 + L5);
                            var pr3 = GetPathPointVector(vp, nx2 - (turningCount + i) + L5, ny1);

                            var pr4 = GetPathPointVector(vp, ox2 - LTurningCenterToFront, ny1);

                            var ep = pr4 - pr3;
                            sp = pr2 - pr0;
                            reverse = true;
                            var reducePointNumber = true;
                            AddArcSettingsPoints(pline, vp, MinTurningRadius, MinTurningRadius,
                                maxwidth, 0, 1, 1, Math.PI / 2, 90,
                                pr2, sp, reverse, reducePointNumber, AutoDrivePathCreator.DrivingModeEnum.Working, out var normal0, out var normal1);

                            // Then along the bottom row to L2 from the left edge, where the
                            // headland laps begin.
                            AddSettingsPoint(pline, vp, ox1 + L2, ny1, +1, 1, 1, 0,
                                AutoDrivePathCreator.DrivingModeEnum.Working);
                        }
                        #endregion
                    }
                }
            }
            #region solve
            // Headland laps spiral inward as in CreatePathForTilling, but with radius-L5 corners
            // built by AddCircularSettingsPointPathNew.
            for (int i = 0; i < turningCount; i++)
            {
                #region 左端旋回部
                // The approach point is fixed at the front reach from the right edge on row ny1 +
                // i. Unlike CreatePathForTilling, it does not move in by i on later laps.
                AddSettingsPoint(pline, vp, ox2 - LTurningCenterToFront, ny1 + i, -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                // The centre is L5 in from both lane nx2 - i and row ny1 + i, so the radius-L5 arc
                // meets both lines.
                AddCircularSettingsPointPathNew(pline, vp, 180, 270, 10,
                    nx2 - i - L5,
                    ny1 + i + L5,
                    L5, 1, 0);
                // Exit point on the right lane, L2 above the bottom edge.
                AddSettingsPoint(pline, vp, nx2 - i, oy1 + L2, 1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                #endregion
                #region 右下旋回部
                // Approach point on the right lane at the front reach below the top edge; the arc
                // centre is L5 in from the lane and from row ny2 - i.
                AddSettingsPoint(pline, vp, nx2 - i, oy2 - LTurningCenterToFront, -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                AddCircularSettingsPointPathNew(pline, vp, 270, 360, 10,
                    nx2 - i - L5,
                    ny2 - i - L5,
                    L5, 1, 0);
                // Exit point on the top row, L2 from the right edge.
                AddSettingsPoint(pline, vp, ox2 - L2, ny2 - i, 1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                #endregion
                #region 右上旋回部
                // Approach point on the top row at the front reach from the left edge, followed by
                // the radius-L5 corner beside the left lane.
                AddSettingsPoint(pline, vp, ox1 + LTurningCenterToFront, ny2 - i, -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                AddCircularSettingsPointPathNew(pline, vp, 0, 90, 10,
                    nx1 + i + L5,
                    ny2 - i - L5,
                    L5, 1, 0);
                // Exit point on the left lane, L2 below the top edge.
                AddSettingsPoint(pline, vp, nx1 + i, oy2 - L2, 1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                #endregion

                // All but the last lap turn onto the bottom row one lane higher, which moves the
                // next lap inward.
                if (i < turningCount - 1)
                {
                    #region 左上旋回部
                    // Approach point on the left lane at the front reach above the bottom edge,
                    // then the radius-L5 corner onto row ny1 + i + 1.
                    AddSettingsPoint(pline, vp, nx1 + i, oy1 + LTurningCenterToFront, -1, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                    AddCircularSettingsPointPathNew(pline, vp, 90, 180, 10,
                        nx1 + i + L5,
                        ny1 + (i + 1) + L5,
                        L5, 1, 0);
                    // Exit point on the raised bottom row, L2 from the left edge.
                    AddSettingsPoint(pline, vp, ox1 + L2, ny1 + (i + 1), 1, 1, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                    #endregion
                }
                else
                {
                    // The last lap ends on its left lane at the front reach above the bottom edge,
                    // flagged 0.
                    AddSettingsPoint(pline, vp, nx1 + i, oy1 + LTurningCenterToFront, 0, 0, 1, 0, AutoDrivePathCreator.DrivingModeEnum.Working);
                }
            }
            #endregion

            // Same name pattern as CreatePath: the field name, a fixed suffix and today's short
            // date.
            pmod.Name = field.Name + " 自動作業経路 : " + DateTimeProxy.Now.ToShortDateString();
            return new RefLineItem(pmod,
                field.ConnectUsername, field.SessionId, "", MinWorkWidth, nowMode: true)
            {
                FieldItemKey = field.ModuleKey,
                FieldName = field.Name,
                Name = pmod.Name,
                RefLineType = RefLineItem.RefLineTypeEnum.Path,
                RefLineStartIndex = 0,
                RefLineEndIndex = pline.Count - 1
            };
        }
    }
}

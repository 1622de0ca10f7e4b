/*
 * Builds a field polygon from positions sampled at the vehicle's current track point. AddField
 * starts a named polygon at the sampling point and vehicle angle, AddFieldPoint appends the
 * current point to its boundary, and RemoveFieldPoint drops the last point while keeping at least
 * one. Every edit does nothing without a field or without a sampling point, and a second field is
 * not started while one exists. UpdateAngles measures, for each boundary edge, the angles between
 * the edge and the vectors to a given position, filling Angles for the caller.
 */
using Aid.GeoInfo;
using Aid.Geometry;
using Aid.Utility;
using Aid.Utility.Common;
using System;
using System.Collections.Generic;

namespace Aid.AgriBusNavi.Guidance
{
    public class FieldMakerModule : ImplementModule
    {
        private GeoInfoModule m_FieldModule;
        private GeoInfoModule m_FieldAreaModule;

        private List<double> m_angles;
        /// <summary>
        /// Holds two entries per boundary vertex, or is null when there is no field or fewer than
        /// two points; it is rebuilt only by UpdateAngles.
        /// </summary>
        public List<double> Angles {
            get {
                return m_angles;
            }
        }

        /// <summary>
        /// 圃場情報モジュールを参照・変更する
        /// </summary>
        public GeoInfoModule FieldModule
        {
            get { return m_FieldModule; }
            set { m_FieldModule = value; }
        }

        public GeoInfoModule FieldAreaModule {
            get {
                return m_FieldAreaModule;
            }
            set {
                m_FieldAreaModule = value;
            }
        }


        public UtmPoint? SamplingPoint
        {
            get
            {
                // Null whenever the current track point has no UTM position, which blocks field
                // creation and point adds.
                return CurrentTrackPoint.UtmPoint;
            }
        }

        public void AddField()
        {
            if (m_FieldModule != null)
            {
                return;
            }
            else if (SamplingPoint == null)
            {
                return;
            }

            // Each point comes from the current sampling position, so a new field begins with one
            // boundary point.
            m_FieldModule = new GeoInfoModule(new Polygon());
            m_FieldModule.Name = "新規ほ場 : " + DateTimeProxy.Now.ToShortDateString();

            // 最初の２点は同一点
            m_FieldModule.Shape.RefPoint.UtmPoint = this.SamplingPoint.Value;
            m_FieldModule.Shape.RefDirection = MobileStatus.Angle.Z;

            AddFieldPoint();
        }

        public void RemoveField()
        {
            if (m_FieldModule == null)
            {
                return;
            }

            m_FieldModule = null;
        }

        public void AddFieldPoint()
        {
            if (m_FieldModule == null)
            {
                return;
            }
            else if (SamplingPoint == null)
            {
                return;
            }
            
            GeoPoint point = m_FieldModule.Boundary.CreateNewPoint();
            point.UtmPoint = this.SamplingPoint.Value;
            m_FieldModule.Boundary.Add(point);
        }

        public void RemoveFieldPoint()
        {
            if (m_FieldModule == null)
            {
                return;
            }

            Points boundary = m_FieldModule.Boundary;
            if (boundary.Count > 1)
            {
                // The last remaining point is never removed; deleting the whole field goes through
                // RemoveField.
                boundary.RemoveAt(boundary.Count - 1);
            }
        }

        public void UpdateAngles(UtmPoint currentPosition) {

            if (m_FieldModule == null) {
                m_angles = null;
                return;
            }

            Points boundary = m_FieldModule.Boundary;

            if (boundary == null || boundary.Count < 2) {
                m_angles = null;
                return;
            }

            m_angles = new List<double>(boundary.Count);

            // Positions are expressed relative to the first boundary point with an identity
            // rotation, so angles are computed in a local frame.
            VectorizedPolygon vPolygon = new VectorizedPolygon(boundary, boundary[0].UtmPoint, Matrix3.Identity, false);
            Vector3 vCurrentPoint = vPolygon.GetVectoredPointOf(currentPosition);

            for (int index = 0; index < vPolygon.Count; index++) {
                // Despite its name, preIndex is the next vertex; the modulo wraps the last vertex
                // back to the first to close the polygon.
                int preIndex = (index + 1) % vPolygon.Count;
                Vector3 boundaryVector = vPolygon[preIndex] - vPolygon[index];
                Vector3 preVector = vCurrentPoint - vPolygon[preIndex];
                Vector3 currentVector = vCurrentPoint - vPolygon[index];
                double boundaryVectorLength = boundaryVector.L;
                double preVectorLength = preVector.L;
                double currentVectorLength = currentVector.L;
                if (boundaryVectorLength > 0 && preVectorLength > 0 && currentVectorLength > 0) {
                    // Two angles are computed, both against the edge direction: one to the
                    // position from the edge's end vertex and one from its start vertex.
                    double preDir = Math.Acos(Vector3.InnerProductXY(boundaryVector, preVector) / (boundaryVectorLength * preVectorLength));
                    m_angles.Add(preDir * Calc.RadianToDegree);
                    preDir = Math.Acos(Vector3.InnerProductXY(boundaryVector, currentVector) / (boundaryVectorLength * currentVectorLength));
                    m_angles.Add(preDir * Calc.RadianToDegree);
                } else {
                    // A zero-length edge, or a position on a vertex, still adds two zeros, so the
                    // list keeps two entries per vertex.
                    m_angles.Add(0.0);
                    m_angles.Add(0.0);
                }
            }
        }
    }
}

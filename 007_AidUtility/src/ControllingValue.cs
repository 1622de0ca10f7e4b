using System;
using System.Runtime.Serialization;

namespace Aid.Utility {
    
    /// <summary>
    /// コントロールする値を提供します。
    /// </summary>
    [DataContract]
    public class ControllingValue<T> : IModifiedDistinguishable where T : struct, IComparable<T> {

        /// <summary>
        /// 値が更新されたかどうか
        /// </summary>
        private bool m_IsModified;

        /// <summary>
        /// 目標値の最小値
        /// </summary>
        private T m_MinTargetValue;

        /// <summary>
        /// 目標値の最大値
        /// </summary>
        private T m_MaxTargetValue;

        /// <summary>
        /// 実測値
        /// </summary>
        private T? m_MeasuredValue;

        /// <summary>
        /// 目標値
        /// </summary>
        private T? m_TargetValue;

        /// <summary>
        /// 値が更新されたかどうか
        /// </summary>
        public bool IsModified => m_IsModified;

        /// <summary>
        /// 目標値の最小値
        /// </summary>
        public T MinTargetValue {

            get {
                return m_MinTargetValue;
            }
            set {
                // min === minTargetValue ?
                int compareResult = value.CompareTo(m_MinTargetValue);
                if (compareResult == 0) {
                    return;
                }

                // min <= maxTargetValue ???
                compareResult = value.CompareTo(m_MaxTargetValue);
                // If the new minimum is above the current maximum, the two swap roles, so Min ≤
                // Max always holds afterwards. For example, with Min 0 and Max 10, setting Min to
                // 15 gives Min 10 and Max 15.
                if (compareResult <= 0) {
                    m_MinTargetValue = value;
                } else {
                    m_MinTargetValue = m_MaxTargetValue;
                    m_MaxTargetValue = value;
                }

                // 更新フラグを立てる
                m_IsModified = true;

                // targetValueが存在するとき、範囲を再調整する
                if (TargetValue.HasValue) {
                    // An existing target is clamped back into the new range. A null target stays
                    // null.
                    TargetValue = Calc.TrimValue(TargetValue.Value, m_MinTargetValue, m_MaxTargetValue);
                }
            }
        }

        /// <summary>
        /// 目標値の最大値
        /// </summary>
        public T MaxTargetValue {

            get {
                return m_MaxTargetValue;
            }
            set {
                // max === maxTargetValue ?
                int compareResult = value.CompareTo(m_MaxTargetValue);
                if (compareResult == 0) {
                    return;
                }

                // minTargetValue <= max ???
                compareResult = value.CompareTo(m_MinTargetValue);
                // This mirrors the minimum setter: a maximum below the current minimum makes the
                // old minimum the maximum and the new value the minimum.
                if (0 <= compareResult) {
                    m_MaxTargetValue = value;
                } else {
                    m_MaxTargetValue = m_MinTargetValue;
                    m_MinTargetValue = value;
                }

                // 更新フラグを立てる
                m_IsModified = true;

                // targetValueが存在するとき、範囲を再調整する
                if (TargetValue.HasValue) {
                    TargetValue = Calc.TrimValue(TargetValue.Value, m_MinTargetValue, m_MaxTargetValue);
                }
            }
        }

        /// <summary>
        /// 実測値
        /// </summary>
        public T? MeasuredValue { 

            get => m_MeasuredValue;
            set => m_MeasuredValue = value;
        }

        /// <summary>
        /// 目標値
        /// </summary>
        public T? TargetValue {

            get {
                return m_TargetValue;
            }
            set {
                // null means no target. Any non-null value is clamped into the current range.
                if (value.HasValue) {
                    m_TargetValue = Calc.TrimValue(value.Value, m_MinTargetValue, m_MaxTargetValue);
                } else {
                    m_TargetValue = null;
                }
            }
        }

        /// <summary>
        /// ControllingValueを生成します。
        /// </summary>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        public ControllingValue(T min, T max) {

            // The constructor bypasses the setters, so min greater than max is stored unswapped.
            m_MinTargetValue = min;
            m_MaxTargetValue = max;
        }

        /// <summary>
        /// 値をコピーします。
        /// </summary>
        public void OverwriteWith(ControllingValue<T> source) {

            // The order matters: the limits are copied before the target so the target is clamped
            // against the source's range. The maximum is raised first when needed, so the limit
            // setters do not swap against the values already present on this instance.
            if (source.MinTargetValue.CompareTo(MaxTargetValue) > 0) {
                MaxTargetValue = source.MaxTargetValue;
            }
            MinTargetValue = source.MinTargetValue;
            MaxTargetValue = source.MaxTargetValue;
            MeasuredValue = source.MeasuredValue;
            TargetValue = source.TargetValue;
        }
    }
}

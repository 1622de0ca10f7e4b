/*
 * Keeps a target value clamped between a minimum and a maximum, alongside a measured value, each
 * guarded by its own validity flag. Writes to TargetValue or MeasuredValue are ignored while the
 * matching flag is false, and both flags start false, so callers must enable them before
 * assigning. Changing a limit sets IsModified and pushes the current target back inside the
 * limits. Only the two limits are marked as data members for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Aid.Utility {

    /// <summary>
    /// コントロールする値を提供します。
    /// </summary>
    [DataContract]
    public class ControlledValue<T> where T : IComparable<T> {

        /// <summary>
        /// 値が更新されたかどうか
        /// </summary>
        private bool _IsModified;

        /// <summary>
        /// 目標値の最小値
        /// </summary>
        [DataMember]
        private T _MinTargetValue;

        /// <summary>
        /// 目標値の最大値
        /// </summary>
        [DataMember]
        private T _MaxTargetValue;

        /// <summary>
        /// 実測値
        /// </summary>
        private T _MeasuredValue;

        /// <summary>
        /// 実測値が有効かどうか。無効なら_MeasuredValueは更新されない。
        /// </summary>
        private bool _IsMeasuredValueValid;

        /// <summary>
        /// 目標値
        /// </summary>
        private T _TargetValue;

        /// <summary>
        /// 目標値が有効かどうか。無効なら_TargetValueは更新されない。
        /// </summary>
        private bool _IsTargetValueValid;

        /// <summary>
        /// 値が更新されたかどうか
        /// </summary>
        public bool IsModified => _IsModified;

        /// <summary>
        /// 目標値の最小値
        /// </summary>
        public T MinTargetValue {
            get => _MinTargetValue;
            set {
                // An equal value returns without touching IsModified. Otherwise the stored minimum
                // becomes the smaller of the old and new values. The target is then raised to at
                // least that minimum, a write that still passes through the validity check of
                // TargetValue.
                int compareResult = value.CompareTo(_MinTargetValue);
                if (compareResult == 0) {
                    return;
                }
                _MinTargetValue = (0 < compareResult ? _MinTargetValue : value);
                _IsModified = true;
                TargetValue = Calc.Max(TargetValue, _MinTargetValue);
            }
        }

        /// <summary>
        /// 目標値の最大値
        /// </summary>
        public T MaxTargetValue {
            get => _MaxTargetValue;
            set {

                // Mirror of the minimum: the stored maximum becomes the larger of the two values,
                // and the target is lowered to at most that maximum.
                int compareResult = value.CompareTo(_MaxTargetValue);
                if (compareResult == 0) {
                    return;
                }
                _MaxTargetValue = (0 < compareResult ? value : _MaxTargetValue);
                _IsModified = true;
                TargetValue = Calc.Min(TargetValue, _MaxTargetValue);
            }
        }

        /// <summary>
        /// 実測値
        /// </summary>
        public T MeasuredValue {
            get => _MeasuredValue;
            set {
                // While IsMeasuredValueValid is false the assignment is dropped silently and the
                // old value stays.
                if (_IsMeasuredValueValid) {
                    _MeasuredValue = value;
                }
            }
        }

        /// <summary>
        /// 実測値が有効かどうか。無効なら_MeasuredValueは更新されない。
        /// </summary>
        public bool IsMeasuredValueValid {
            get => _IsMeasuredValueValid;
            set {
                if (value == _IsMeasuredValueValid) {
                    return;
                }
                _IsMeasuredValueValid = value;
            }
        }

        /// <summary>
        /// 目標値
        /// </summary>
        public T TargetValue {
            get => _TargetValue;
            set {
                if (_IsTargetValueValid) {
                    // TrimValue orders the two limits itself, so even a minimum above the maximum
                    // yields a value between them.
                    _TargetValue = Calc.TrimValue(value, _MinTargetValue, _MaxTargetValue);
                }
            }
        }

        /// <summary>
        /// 目標値が有効かどうか。無効なら_TargetValueは更新されない。
        /// </summary>
        public bool IsTargetValueValid {
            get => _IsTargetValueValid;
            set {
                if (value == _IsTargetValueValid) {
                    return;
                }
                _IsTargetValueValid = value;
            }
        }

        /// <summary>
        /// ControlledValueを生成します。
        /// </summary>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        public ControlledValue(T min, T max) {

            // The limits are stored without ordering; the target and measured values start at
            // default(T), with both flags false.
            _MinTargetValue = min;
            _MaxTargetValue = max;
        }
    }
}

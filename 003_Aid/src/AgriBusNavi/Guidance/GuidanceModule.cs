/*
 * Abstract base for guidance modules; it holds the guidance-mode flag and the cross-track and
 * heading results that subclasses write through protected setters each cycle. StartGuidance and
 * StopGuidance only toggle the flag, and both stay overridable.
 */
using Aid.AgriBusCore;
using Aid.Geometry;
using Aid.GeoInfo;
using Aid.Messages.AgriBus;
using Aid.Navigation;

namespace Aid.AgriBusNavi.Guidance
{
    /// <summary> 
    /// 走行案内に関する処理を実装する抽象クラス
    /// </summary> 
    public abstract class GuidanceModule : MobileModule
    {
        #region PublicProperties

        /// <summary>
        /// The flag is false from construction until StartGuidance runs.
        /// </summary>
        public virtual bool IsInGuidanceMode { get; protected set; }


        /// <summary>
        /// 直進モードで移動体が目標に向かう方向の位置、曲線モードで移動体の進路
        /// </summary>
        public UtmPoint SightPoint { get; protected set; }

        /// <summary>
        /// Stays false until a subclass produces a valid offset, so consumers should check it
        /// before using the error values.
        /// </summary>
        public bool IsValidOffset { get; protected set; }

        /// <summary>
        /// 基準線に最短の地点から現在位置へ向かう横方向偏差ベクトル
        /// </summary>
        public Vector3 CrossTrackErrorV { get; protected set; }
        /// <summary>
        /// 基準線から横方向偏差ベクトルの大きさに対して符号付き横方向偏差
        /// </summary>
        public double CrossTrackError { get; protected set; }

        /// <summary>
        /// 基準線に最短の地点から現在位置へ向かう横方向偏差ベクトル
        /// </summary>
        public Vector3 CrossTrackErrorActualV { get; protected set; }
        /// <summary>
        /// 基準線から横方向偏差ベクトルの大きさに対して符号付き横方向偏差
        /// </summary>
        public double CrossTrackErrorActual { get; protected set; }

        /// <summary>
        /// 基準線方向に対する進行方向の差
        /// </summary>
        public double HeadingOffset { get; protected set; }
        #endregion


        #region PublicMethods
        /// <summary>
        /// GuidanceModuleのコンストラクタ
        /// </summary>
        public GuidanceModule()
        {
            // Both flags start false, so a new module is neither guiding nor reporting a usable
            // offset.
            IsInGuidanceMode = false;
            IsValidOffset = false;
        }

        /// <summary>
        ///走行案内機能の開始
        /// </summary>
        public virtual void StartGuidance()
        {
            IsInGuidanceMode = true;
        }

        /// <summary>
        ///走行案内機能の終了
        /// </summary>
        public virtual void StopGuidance()
        {
            IsInGuidanceMode = false;
        }

        #endregion
    }
}

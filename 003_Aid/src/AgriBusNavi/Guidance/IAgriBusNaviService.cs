/*
 * Guidance host contract: callbacks for a reference line's lifecycle, plus accessors for the user
 * name, the session id and new document ids.
 */
using Aid.GeoInfo;

namespace Aid.AgriBusNavi.Guidance
{
    public interface IAgriBusNaviService
    {
        /// <summary>
        /// Callers may omit field and abAuto, which then arrive as null and false.
        /// </summary>
        void OnRefLineCreated(RefLineItem RefLine, GeoInfoModule? field = null, bool abAuto = false);
        void OnRefLineUpdated(RefLineItem RefLine);
        void OnRefLineClearing(RefLineItem RefLine);
        string GetConnectUsername();
        string GetSessionId();
        /// <summary>
        /// 文書IDを作成する
        /// </summary>
        /// <returns></returns>
        string GenerateDocumentId();
    }
}

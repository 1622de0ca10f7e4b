/*
 * Keeps an ordered list of geographic points, each with a row of float attribute values. As points
 * are added, inserted, moved, removed or cleared, it keeps running coordinate bounds, a centroid
 * and per-attribute min, max, mean and standard deviation up to date. Every add path first creates
 * the point's attribute row, then stores the point, updates the statistics incrementally and
 * raises PointAdded. Removal runs the running-mean updates before the list entry goes and the
 * bound rescans after it. Coordinates are moved into the reference point's zone before any
 * comparison. SuspendUpdating and ResumeUpdating defer full rescans during bulk edits, and
 * ToString and Restore write and read a tab-separated text form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Aid.Utility;

namespace Aid.GeoInfo
{
	/// <summary>
	/// Abstract base for the concrete shapes that CreateFrom builds. Enumeration yields the stored
	/// GeoPoint objects in list order as plain objects, because only the non-generic IEnumerable is
	/// implemented.
	/// </summary>
	public abstract class Shape: IEnumerable
	{
		#region Const
		protected const char TabChar = '\t';
		protected const string TabString = "\t";
		/// <summary>
		/// Every line that ToString and its Append helpers write ends with this CR LF pair.
		/// </summary>
		protected const string CrlfString = "\r\n";
		protected const string NoHeaderString = "No\tHeader\tString";
		#endregion

		#region Events イベント 
		/// <summary>
		/// Backing delegates for the events declared near the end of the class. The event accessors
		/// add and remove handlers here, and the Send methods call each subscriber in turn.
		/// </summary>
		private EventHandler<NumericAttributeInfoMessagingEventArgs> _NumericAttributeInfoAdded;
		private EventHandler<NumericAttributeInfoMessagingEventArgs> _NumericAttributeInfoRemoved;
		private EventHandler<NumericAttributeInfoMessagingEventArgs> _NumericAttributeInfoChanged;
		private EventHandler<NumericAttributeChangedMessagingEventArgs> _NumericAttributeChanged;
		private EventHandler<GeoPointMessagingEventArgs> _PointAdded;
		private EventHandler<GeoPointPositionChangedMessagingEventArgs> _PointChanged;
		private EventHandler<GeoPointMessagingEventArgs> _PointRemoving;
		private EventHandler<GeoPointPositionChangedMessagingEventArgs> _RefPointChanged;
		private EventHandler<MessagingEventArgs> _ShapeClearing;
		#endregion

		#region Properties プロパティ 

		#region 位置情報プロパティ Positional informations (including GeoPoints)
		
		/// <summary>
		/// 点データの全てのローカル直交座標値が集計済みかどうかを指定する値を取得します。
		/// </summary>
		public bool IsValid { get; private set; }

		/// <summary>
		/// Component-wise lower bound over all points, stored in the reference point's zone, so it
		/// need not be one of the shape's points. The rescans set it to UtmPoint.Zero when the
		/// shape is empty.
		/// </summary>
		private UtmPoint _MinUtmPoint;

		/// <summary>
		/// Component-wise upper bound, kept in the reference zone together with _MinUtmPoint; Size
		/// and CenterUtmPoint are both derived from this pair.
		/// </summary>
		private UtmPoint _MaxUtmPoint;

		/// <summary>
		/// Running centroid kept by incremental mean formulas rather than by summing, stored in the
		/// reference zone; RecalcPointStats rebuilds it by replaying the points in order.
		/// </summary>
		private UtmPoint _AverageUtmPoint;


		/// <summary>
		/// Only stored, stamped as modified and written out by ToString and Restore; none of the
		/// geometry queries here read it.
		/// </summary>
		private double _RefDirection = 0;

		/// <summary>
		/// Attribute definitions keyed by name. Each info's AttributeIndex is the slot of its value
		/// in every point's NumericAttributeElement row, and GetNumericAttributeValue rejects any
		/// index at or above this dictionary's count, so the indices are kept dense from zero.
		/// </summary>
		private Dictionary<string, NumericAttributeInfo> _NumericAttributeInfo;
		#endregion

		#region 遅延更新フラグ関係
		/// <summary>
		/// 一時的な更新抑止状態にあるかどう
		/// </summary>
		private bool IsRecalcSuspending { get; set; } = false;

		/// <summary>
		/// 位置座標の最大最小値を再計算する必要があるか
		/// </summary>
		private bool RecalcPointMinMaxNeeded { get; set; } = false;
		/// <summary>
		/// 数値属性の最大最小値を再計算する必要があるか
		/// </summary>
		private bool RecalcAttributeMinMaxNeeded { get; set; } = false;
		/// <summary>
		/// 位置座標に関する一般統計（平均（重心）値等）を再計算する必要があるか
		/// </summary>
		private bool RecalcPointStatsNeeded { get; set; } = false;
		/// <summary>
		/// 数値属性に関する一般統計（平均、分散）を再計算する必要があるか
		/// </summary>
		private bool RecalcAttributeStatsNeeded { get; set; } = false;

		#endregion

		#region その他
		/// <summary>
		/// Starts true, so a new shape reads as modified. SetIsModified sets it again after each
		/// change; only the IsModified setter can clear it.
		/// </summary>
		private bool _IsModified = true;

		/// <summary>
		/// スレッドセーフの削除処理用のオブジェクト
		/// </summary>
		public Object GeoPointRemovingSyncRoot { get; } = new();

		/// <summary>
		/// スレッドセーフの挿入処理用のオブジェクト
		/// The same object as GeoPointRemovingSyncRoot, so adds and removes exclude each other.
		/// </summary>
		public Object GeoPointAppendSyncRoot => GeoPointRemovingSyncRoot;

		/// <summary>
		/// Held while an attribute column is added to or removed from every point's row.
		/// </summary>
		public Object NumericAttributeRemovingSyncRoot { get; } = new();

		/// <summary>
		/// Held only while an attribute is renamed, which changes the dictionary key but no row.
		/// </summary>
		public Object NumericAttributeHandlingSyncRoot { get; } = new();

		#endregion

		#endregion

		/// <summary>
		/// 数値属性情報を指定して図形を初期化する
		/// </summary>
		/// <param name="numericAttributeInfo"></param>
		protected Shape(Dictionary<string, NumericAttributeInfo> numericAttributeInfo)
		{
			// The shape listens to its own reference point so that a zone change can trigger
			// rescans in OnRefPointChanged. IsValid stays false until the first point is stored,
			// and that point then overwrites this blank reference point.
			RefPoint = new GeoPoint();
			RefPoint.PointChanged += this.OnRefPointChanged;
			if (numericAttributeInfo == null)
			{
				_NumericAttributeInfo = new Dictionary<string, NumericAttributeInfo>();
				return;
			}
			// The dictionary is copied, so later key additions and removals here do not reach the
			// caller's dictionary. The NumericAttributeInfo objects themselves are shared, so
			// index shifts and statistics written here are visible through the caller's entries.
			_NumericAttributeInfo = new Dictionary<string, NumericAttributeInfo>(numericAttributeInfo);
		}

		/// <summary>
		/// 変更されたかどうか
		/// </summary>
		public bool IsModified
		{
			get
			{
				return _IsModified;
			}
			set
			{
				_IsModified = value;
			}
		}

		internal bool _IsValidFromMinDateTime = true;
		public bool IsValidFromMinDateTime
		{
			get
			{
				return _IsValidFromMinDateTime;
			}
			set
			{
				// An unchanged value returns early, so ModifiedDateTime is not stamped for a no-op
				// assignment.
				if (value == _IsValidFromMinDateTime)
				{
					return;
				}

				_IsValidFromMinDateTime = value;
				// Turning the flag on moves ValidFrom to DateTime.MinValue. Turning it off sets
				// ValidFrom to the earlier of now and ValidUntil, so the range never starts after
				// it ends; for example, if ValidUntil was yesterday, ValidFrom becomes yesterday.
				if (_IsValidFromMinDateTime)
				{
					_ValidFrom = DateTime.MinValue;
				}
				else
				{
					_ValidFrom = Aid.Utility.Common.DateTimeProxy.Now < _ValidUntil
						? Aid.Utility.Common.DateTimeProxy.Now : _ValidUntil;
				}
				SetIsModified();
			}
		}

		internal DateTime _ValidFrom = DateTime.MinValue;
		public DateTime ValidFrom
		{
			get
			{
				return _ValidFrom;
			}
			set
			{
				if (value == _ValidFrom)
				{
					return;
				}

				_ValidFrom = value;
				// Keeps the flag in step with the date: assigning DateTime.MinValue directly turns
				// the flag on, and any other date turns it off.
				_IsValidFromMinDateTime = _ValidFrom == DateTime.MinValue;
				SetIsModified();
			}
		}

		internal bool _IsValidUntilMaxDateTime = true;
		public bool IsValidUntilMaxDateTime
		{
			get
			{
				return _IsValidUntilMaxDateTime;
			}
			set
			{
				if (value == _IsValidUntilMaxDateTime)
				{
					return;
				}

				_IsValidUntilMaxDateTime = value;
				// Mirror of IsValidFromMinDateTime: on means DateTime.MaxValue, off means the
				// later of now and ValidFrom, so ValidUntil never precedes ValidFrom.
				if (_IsValidUntilMaxDateTime)
				{
					_ValidUntil = DateTime.MaxValue;
				}
				else
				{
					_ValidUntil = _ValidFrom < Aid.Utility.Common.DateTimeProxy.Now
						? Aid.Utility.Common.DateTimeProxy.Now : _ValidFrom;
				}
				SetIsModified();
			}
		}

		internal DateTime _ValidUntil = DateTime.MaxValue;
		public DateTime ValidUntil
		{
			get
			{
				return _ValidUntil;
			}
			set
			{
				if (value == _ValidUntil)
				{
					return;
				}

				_ValidUntil = value;
				// Assigning DateTime.MaxValue turns the open-ended flag back on; any other date
				// turns it off.
				_IsValidUntilMaxDateTime = _ValidUntil == DateTime.MaxValue;
				SetIsModified();
			}
		}


		/// <summary>
		/// 最終更新のUTC日時
		/// </summary>
		public DateTime ModifiedDateTime { get; set; }

		/// <summary>
		/// List order is the index used by the indexer, by the PointAdded and PointRemoving events
		/// and by the rows that ToString writes.
		/// </summary>
		private List<GeoPoint> _GeoPoints = new();

		/// <summary>
		/// Attribute rows keyed by the point object. The add paths create a row before storing the
		/// point, and Remove deletes it after the list removal; because the point is the key, a
		/// point that already has a row is refused by AddNumericAttributes.
		/// </summary>
		private Dictionary<GeoPoint, NumericAttributeElement> _NumericAttributeElementList = new();

		/// <summary>
		/// 参照座標
		/// </summary>
		public GeoPoint RefPoint { get; set; }

		/// <summary>
		/// 図形がもつ点データのリストを返す
		/// </summary>
		public virtual GeoPoint this[int index] => _GeoPoints[index];

		/// <summary>
		/// 図形を構成するユニーク最小座標値を返す
		/// </summary>
		public UtmPoint MinUtmPoint => _MinUtmPoint;
		/// <summary>
		/// 図形を構成するユニーク最大座標値を返す
		/// </summary>
		public UtmPoint MaxUtmPoint => _MaxUtmPoint;
		/// <summary>
		/// 図形を構成するユニーク重心座標値を返す
		/// </summary>
		public UtmPoint AverageUtmPoint => _AverageUtmPoint;
		/// <summary>
		/// 図形の寸法を返す
		/// </summary>
		public Aid.Geometry.Vector3 Size => _MaxUtmPoint - _MinUtmPoint;
		/// <summary>
		/// 図形の中点座標を返す
		/// </summary>
		public UtmPoint CenterUtmPoint => _MinUtmPoint + (_MaxUtmPoint - _MinUtmPoint) / 2;


		/// <summary>
		/// 図形の表示原点座標（参照座標）における図形の方位角（単位は度）を取得、設定する（ポリゴンは使わない）
		/// 当面、ポイントクラウド用
		/// </summary>
		public double RefDirection {
			get => _RefDirection;
			set
			{
				// The setter stamps the shape as modified on every assignment, even when the value
				// is the same.
				_RefDirection = value;
				SetIsModified();
			}
		}


		#region 属性情報プロパティ

		public Dictionary<string, NumericAttributeInfo> NumericAttributeInfo => _NumericAttributeInfo;

		/// <summary>
		/// Scratch array reused across the Add overloads to hold the caller's attribute names; it
		/// is reallocated only when the caller's attribute count differs, and it is read only
		/// inside the GeoPointAppendSyncRoot lock.
		/// </summary>
		private string[] NumericAttriButeKeyBufferForAddNewPoint { get; set; }

		public List<NumericAttributeInfo> SortedNumericAttributeInfo
		{
			get
			{
				List<NumericAttributeInfo> lst = new(this.NumericAttributeInfo.Values);
				// Ordered by SortIndex, which is the display order ToString uses for columns.
				// List.Sort is not stable, so infos with equal SortIndex come out in no fixed
				// order.
				lst.Sort((NumericAttributeInfo info1, NumericAttributeInfo info2) => { return info1.SortIndex - info2.SortIndex; });
				return lst;
			}
		}

		public NumericAttributeInfo[] ArrayedNumericAttributeInfo
		{
			get
			{
				List<NumericAttributeInfo> lst = new(this.NumericAttributeInfo.Values);
				// Ordered by AttributeIndex, that is, by the slot order of each point's value row.
				lst.Sort((NumericAttributeInfo info1, NumericAttributeInfo info2) => { return info1.AttributeIndex - info2.AttributeIndex; });
				return lst.ToArray();
			}
			set
			{
				if (value == null)
				{
					return;
				}

				// Each info keeps its own AttributeIndex because autoIndex is false; a name that
				// is already registered throws ArgumentException partway through the array.
				foreach (NumericAttributeInfo numAttrInfo in value)
				{
					AddNumericAttributeInfo(numAttrInfo, false);
				}
			}
		}
		#endregion

		#region 点の検索プロパティ

		/// <summary>
		/// 与えられた座標値に最も近い点と、その格納番号を返す。
		/// </summary>
		/// <param name="utmPoint"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		public GeoPoint GetNearestPoint(UtmPoint utmPoint)
		{
			// Uses the identity matrix and discards the shape and index outputs.
			return GetNearestPoint(utmPoint, Aid.Geometry.Matrix3.Identity, out _, out _);
		}


		/// <summary>
		/// 図形上で、与えられた座標値に最も近い点と、その格納番号を返す。
		/// </summary>
		/// <param name="utmPoint"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		public virtual GeoPoint GetNearestPoint(UtmPoint utmPoint, Aid.Geometry.Matrix3 transformingMatrix, out Shape nearestShape, out int index)
		{
			GeoPoint geoPoint = null;
			// Returns null with index 0 for an empty shape. The points and the query are both
			// taken relative to RefPoint and passed through the same matrix, so the nearest index
			// in the local frame is also the index into _GeoPoints.
			nearestShape = this; // 常に自身になる
			index = 0;
			if(this.Count > 0)
			{
				// VectorizedPoints entry i stands for _GeoPoints[i]; the lookup on the next lines
				// depends on that matching order.
				VectorizedPoints vPoints = new(this, RefPoint.UtmPoint, transformingMatrix, true); // 頂点を再計算させる
				Aid.Geometry.Vector3 vec = utmPoint - RefPoint.UtmPoint;
				vec = transformingMatrix * vec;
				int i = vPoints.GetNearestPointIndex(vec);
				geoPoint = _GeoPoints[i];
				index = i;
			}
			return geoPoint;
		}

		/// <summary>
		/// 図形上で、中心座標と半径で与えられる円に含まれる座標値の点を返す。
		/// </summary>
		/// <param name="utmPoint"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		public Points GetContainingPoints(UtmPoint utmPoint, double r)
		{
			return GetContainingPoints(utmPoint, r, Aid.Geometry.Matrix3.Identity);
		}

		/// <summary>
		/// 図形上で、中心座標と半径で与えられる円に含まれる座標値の点を返す。
		/// </summary>
		/// <param name="utmPoint"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		public Points GetContainingPoints(UtmPoint utmPoint, double r, Aid.Geometry.Matrix3 transformingMatrix)
		{
			Points pts = new();

			UtmPoint refUtmPoint = RefPoint.UtmPoint;
			// The query centre is moved into the same local frame as the vertices, so the radius
			// is measured in transformed units when the matrix scales.
			VectorizedPoints vPoints = new(this, refUtmPoint, transformingMatrix, true); // 頂点を再計算させる
			Aid.Geometry.Vector3 vec = transformingMatrix * (utmPoint - refUtmPoint);

			// The boundary is inclusive: with r 5, a point offset by (3, 4) has length 5 and is
			// included.
			for (int i = 0; i < vPoints.Count; i++)
			{
				// 半径内かどうか
				if ((vPoints[i] - vec).L <= r)
				{
					pts.Add(_GeoPoints[i]);
				}
			}
			return pts;
		}

		/// <summary>
		/// 図形上で、与えられたポリゴンに含まれる座標値の点を返す。
		/// </summary>
		/// <param name="polygon"></param>
		/// <returns></returns>
		public Points GetContainingPoints(Polygon polygon)
		{
			return GetContainingPoints(polygon, Aid.Geometry.Matrix3.Identity);
		}

		/// <summary>
		/// 図形上で、与えられたポリゴンに含まれる座標値の点を返す。
		/// </summary>
		/// <param name="polygon"></param>
		/// <returns></returns>
		public Points GetContainingPoints(Polygon polygon, Aid.Geometry.Matrix3 transformingMatrix)
		{
			Points pts = new();

			UtmPoint refUtmPoint = RefPoint.UtmPoint;
			// The polygon is vectorized once in the same frame that each point is transformed into
			// below.
			VectorizedPolygon vPolygon = new(polygon, refUtmPoint, transformingMatrix, false);
			// The lock stops removals from shifting indices while the loop walks the list.
			lock (GeoPointRemovingSyncRoot)
			{
				for (int i = 0; i < this.Count; i++)
				{
					GeoPoint geoPoint = _GeoPoints[i];
					Aid.Geometry.Vector3 vec = transformingMatrix * (geoPoint.UtmPoint - refUtmPoint);
					// 含まれているかどうか
					if (vPolygon.Contains(vec))
					{
						pts.Add(geoPoint);
					}
				}
			}
			return pts;
		}

		public bool IsIncludedIn(Polygon polygon)
		{
			return IsIncludedIn(polygon, Aid.Geometry.Matrix3.Identity);
		}
		
		/// <summary>
		/// 与えられたポリゴン内に、このGeoPointsにある点がすべて含まれているかどうか、を調べる。
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public virtual bool IsIncludedIn(Polygon polygon, Aid.Geometry.Matrix3 transformingMatrix)
		{
			// A null polygon throws, and an empty polygon or empty shape gives false rather than a
			// vacuous true.
			if(polygon == null)
			{
				throw new ArgumentNullException();
			}

			if(polygon.Count == 0 || Count == 0)
			{
				return false;
			}

			VectorizedPoints vThisPoints = new(this, RefPoint.UtmPoint, transformingMatrix, false);
			VectorizedPolygon vOtherPolygon = new(polygon, RefPoint.UtmPoint, transformingMatrix, false);
			// Both sides are taken relative to this shape's RefPoint and the same matrix before
			// the comparison is delegated.
			return vThisPoints.IsIncludedIn(vOtherPolygon);
		}
		/// <summary>
		/// このポリゴン内に、与えられたGeoPointsにある点がすべて含まれているかどうか、を調べる。
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool IsContainedIn(Polygon polygon)
		{
			return IsContainedIn(polygon, Aid.Geometry.Matrix3.Identity);
		}

		/// <summary>
		/// このポリゴン内に、与えられたGeoPointsにある点がすべて含まれているかどうか、を調べる。
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public virtual bool IsContainedIn(Polygon polygon, Aid.Geometry.Matrix3 transformingMatrix)
		{
			if (polygon == null)
			{
				throw new ArgumentNullException();
			}

			// As in IsIncludedIn, an empty polygon or an empty shape gives false.
			if (polygon.Count == 0 || Count == 0)
			{
				return false;
			}

			VectorizedPoints thisPoints = new(this, RefPoint.UtmPoint, transformingMatrix, false);
			VectorizedPolygon otherPolygon = new(polygon, RefPoint.UtmPoint, transformingMatrix, false);

			// 全要素の中から、外部にあるものを探し、外部にあるものがあれば、失敗(false)を返す。

			Aid.Geometry.Vector3 minimal = thisPoints.Min - otherPolygon.Max;
			// If the smallest X of these points exceeds the polygon's largest X, minimal.X is
			// positive and no point can lie inside. For example, points spanning X 10 to 20
			// against a polygon spanning 0 to 5 give 10 - 5 = 5 > 0, so the result is false. Z is
			// not checked.
			Aid.Geometry.Vector3 maximal = thisPoints.Max - otherPolygon.Min;

			// Only disjoint boxes are rejected here; overlapping boxes fall through to the
			// point-by-point test.
			if (minimal.X > 0 || maximal.X < 0 || minimal.Y > 0 || maximal.Y < 0)
			{
				return false;
			}

			bool includable = true;
			// Stops at the first point outside the polygon.
			for (int i = 0; i < thisPoints.Count; i++)
			{
				Aid.Geometry.Vector3 currentPoint = thisPoints[i];
				if (!otherPolygon.Contains(currentPoint))
				{
					includable = false;
					break;
				}
			}

			return includable;
		}

		#endregion

		#region 属性情報の追加、削除メソッド

		/// <summary>
		/// 指定した数値属性情報として登録する。
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public NumericAttributeInfo AddNumericAttributeInfoFrom(NumericAttributeInfo info)
		{
			// The caller's info object is not registered. A new one is built from its fields, and
			// the AttributeIndex passed in is replaced by the next free slot, because this
			// overload uses autoIndex true.
			return AddNumericAttributeInfo(
				info.Name,
				info.Unit,
				info.Format,
				info.Caption,
				info.AttributeIndex,
				info.SortIndex);
		}

		/// <summary>
		/// 属性情報を追加する
		/// </summary>
		/// <param name="name"></param>
		/// <param name="unit"></param>
		/// <param name="format"></param>
		/// <param name="caption"></param>
		/// <returns>追加した属性情報</returns>
		public NumericAttributeInfo AddNumericAttributeInfo(
			string name, string unit, string format, string caption, int attrIndex, int sortIndex)
		{
			// The new info becomes the last column; the returned object is the one now held in
			// NumericAttributeInfo.
			NumericAttributeInfo info = new NumericAttributeInfo(name, unit, format, caption, attrIndex, sortIndex);
			AddNumericAttributeInfo(info, true);
			return info;
		}

		/// <summary>
		/// 数値属性情報を追加する。
		/// 既存の点には、追加した属性の値として0が挿入される。
		/// </summary>
		/// <param name="info"></param>
		protected void AddNumericAttributeInfo(NumericAttributeInfo info, bool autoIndex)
		{
			// A duplicate name is rejected before any row is touched.
			if (_NumericAttributeInfo.ContainsKey(info.Name))
			{
				throw new ArgumentException();// 既にあるキーを使おうとしてはならないYO
			}

			lock (NumericAttributeRemovingSyncRoot)
			{
				// Every stored point gets a 0 appended to its row. With two attributes, each row
				// grows from 2 to 3 values, and under autoIndex the info receives index 2, the
				// slot just filled. With autoIndex false, the info keeps its own AttributeIndex
				// while the 0 still goes to the end of each row.
				for (int i = 0; i < Count; i++)
				{
					GeoPoint geoPoint = _GeoPoints[i];
					AddNumericAttribute(geoPoint, 0);
				}

				if (autoIndex)
				{
					// The count is read before the Add below, so it equals the new column's slot.
					info.AttributeIndex = _NumericAttributeInfo.Count;
				}
				_NumericAttributeInfo.Add(info.Name, info);
			}
			// The event is raised after the lock is released.
			_NumericAttributeInfoAdded?.Invoke(this, new NumericAttributeInfoMessagingEventArgs(info));
		}

		/// <summary>
		/// 番号:0の属性しか無い状態で油断すると、
		/// フレームワーク外の処理においてminValue, maxValueが不定値に汚染され、
		/// 大分余計なことをしなければならなくなるので、注意！と言わねばならぬ。
		/// </summary>
		/// <param name="name"></param>
		public void RemoveNumericAttributeInfo(string name)
		{
			if (!_NumericAttributeInfo.ContainsKey(name))
			{
				throw new ArgumentException();
			}

			NumericAttributeInfo info;
			lock (NumericAttributeRemovingSyncRoot)
			{
				// Infos with a higher index move down by one so the indices stay dense. With A 0,
				// B 1 and C 2, removing B gives C index 1, and each row [a, b, c] becomes [a, c].
				// The removed info's own index is left unchanged, so it still names the slot to
				// delete below.
				info = _NumericAttributeInfo[name];

				// 削除した属性より後に追加された属性については、それぞれ位置をひとつずつ前に繰り上げる
				foreach (NumericAttributeInfo numAttrInfo in _NumericAttributeInfo.Values)
				{
					if (numAttrInfo.AttributeIndex > info.AttributeIndex) // 後に追加されたもの
					{
						numAttrInfo.AttributeIndex--; //ひとつ前に繰り上げる。（あくまでも相対的な順番の入れ替えに過ぎない。）
					}
				}

				_NumericAttributeInfo.Remove(name);

				int i = info.AttributeIndex; // 削除対象属性の格納番号
				// Locks are taken in the order attribute lock, then point lock, so no point can
				// leave the list while its row is shortened.
				lock (GeoPointRemovingSyncRoot)
				{
					foreach (GeoPoint point in _GeoPoints)
					{
						RemoveNumericAttribute(point, i);
					}
				}
			}

			_NumericAttributeInfoRemoved?.Invoke(this, new NumericAttributeInfoMessagingEventArgs(info));
		}

		/// <summary>
		/// 数値属性の名前を変更する。
		/// </summary>
		public void ChangeNumericAttributeName(string currentName, string newName)
		{
			// Both names are checked before anything changes, so a failed rename leaves the
			// dictionary as it was.
			if (!_NumericAttributeInfo.ContainsKey(currentName))
			{
				throw new ArgumentException();// 存在しない名前を更新しようとしてはならないYO
			}
			if (_NumericAttributeInfo.ContainsKey(newName))
			{
				throw new ArgumentException(); // 既にあるキーを使おうとしてはならないYO
			}


			NumericAttributeInfo removedInfo;
			lock (NumericAttributeHandlingSyncRoot)
			{
				// The same info object is kept under its new key with its AttributeIndex
				// unchanged, so no point row needs to change; only the dictionary key must be
				// replaced.
				removedInfo = _NumericAttributeInfo[currentName];
				_NumericAttributeInfo.Remove(currentName);
				removedInfo.Name = newName;
				_NumericAttributeInfo.Add(removedInfo.Name, removedInfo);
			}

			_NumericAttributeInfoChanged?.Invoke(this, new NumericAttributeInfoMessagingEventArgs(removedInfo));
		}

		/// <summary>
		/// 指定した値属性情報を返す
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public NumericAttributeInfo GetNumericAttributeInfo(string name)
		{
			// Null or empty names return null instead of reaching the dictionary, which would
			// throw on a null key.
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}

			NumericAttributeInfo info = null;
			_NumericAttributeInfo.TryGetValue(name, out info);

			return info;
		}



		/// <summary>
		/// 指定した値属性情報が存在するかどうかを返す
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool ContainsNumericAttributeInfo(string name)
		{
			// Null or empty names report false instead of throwing.
			if (string.IsNullOrEmpty(name))
			{
				return false;
			}

			return _NumericAttributeInfo.ContainsKey(name);
		}

		#endregion

		#region Protected methods 継承した図形型向けに 

		/// <summary>
		/// 最後尾に点が追加された時の統計値更新
		/// </summary>
		/// <param name="point"></param>
		private void UpdateOnAdded(GeoPoint point)
		{
			// The shape subscribes to the point's moves. Remove and Clear unsubscribe it.
			point.PointChanged += this.OnPointChanged;
			// The point is already in the list, so Count here is the new total n. The running
			// formulas divide by n, and n 1 seeds the bounds and statistics from this point alone.
			UpdatePointMinMaxOnAdded(point, Count);
			UpdatePointStatsOnAdded(point, Count);
			UpdateAttributeMinMaxOnAdded(point, Count);
			UpdateAttributeStatsOnAdded(point, Count);
		}


		/// <summary>
		/// 図形を構成する点から、ユニーク最小座標値、ユニーク最大座標値を再計算
		/// </summary>
		private void RecalcPointMinMax()
		{
			// Rebuilds the bounds by replaying each point as if it were being added, with counts 1
			// to n; count 1 reseeds, so the previous bounds are discarded. An empty shape gets
			// Zero bounds.
			lock (GeoPointRemovingSyncRoot)
			{
				if (Count <= 0)
				{
					_MinUtmPoint = _MaxUtmPoint = UtmPoint.Zero;
					return;
				}

				for (int i = 0; i < Count; i++)
				{
					GeoPoint point = _GeoPoints[i];
					UpdatePointMinMaxOnAdded(point, i + 1);
				}
			}
		}

		/// <summary>
		/// 図形を構成する点から、一般統計（平均（重心）値等）を再計算
		/// </summary>
		private void RecalcPointStats()
		{
			// Replaying the running mean gives the plain mean: X values 0, 10 and 20 pass through
			// 0, then 5, then 10.
			lock (GeoPointRemovingSyncRoot)
			{
				if (Count <= 0)
				{
					_AverageUtmPoint = UtmPoint.Zero;
					return;
				}

				for (int i = 0; i < Count; i++)
				{
					UpdatePointStatsOnAdded(_GeoPoints[i], i + 1);
				}
			}
		}

		/// <summary>
		/// 図形を構成する点から、数値属性情報の最小最大値を再計算
		/// </summary>
		private void RecalcAttributeMinMax()
		{
			lock (GeoPointRemovingSyncRoot)
			{
				if (Count <= 0)
				{
					// With no points, each attribute's count, min and max are set to 0.
					foreach (NumericAttributeInfo info in _NumericAttributeInfo.Values)
					{
						info.StatInfo.Count = 0;
						info.StatInfo.MinValue = 0;
						info.StatInfo.MaxValue = 0;
					}
					return;
				}

				for (int i = 0; i < Count; i++)
				{
					UpdateAttributeMinMaxOnAdded(_GeoPoints[i], i + 1);
				}
			}
		}

		/// <summary>
		/// 図形を構成する点から、数値属性情報の一般統計（平均、分散）を再計算
		/// </summary>
		private void RecalcAttributeStats()
		{
			lock (GeoPointRemovingSyncRoot)
			{
				if (Count <= 0)
				{
					// With no points, each attribute's count, mean, mean of squares and standard
					// deviation are set to 0.
					foreach (NumericAttributeInfo info in _NumericAttributeInfo.Values)
					{
						info.StatInfo.Count = 0;
						info.StatInfo.SQAverage = info.StatInfo.Stdev = info.StatInfo.Average = 0;
					}
					return;
				}

				for (int i = 0; i < Count; i++)
				{
					UpdateAttributeStatsOnAdded(_GeoPoints[i], i + 1);
				}
			}
		}
		/// <summary>
		/// 図形に点が追加されたときの、図形を構成する点から、ユニーク最小座標値、ユニーク最大座標値を更新
		/// </summary>
		/// <param name="point"></param>
		private void UpdatePointMinMaxOnAdded(GeoPoint point, int count)
		{
			// アドオン点をそのまま処理すると、最小値最大値が正しく更新されない為、ゾーンを合わせるということをする
			UtmZone origZone = RefPoint.UtmPoint.Zone;
			// The result keeps origZone, so the bounds stay in the reference zone; if that zone
			// later changes, OnRefPointChanged rescans.
			UtmPoint addedUtmPoint = point.UtmPoint.ChangeZone(origZone);

			// The first point, or a replay restarting at count 1, sets both bounds to the point
			// itself.
			if (count <= 1)
			{
				_MinUtmPoint = _MaxUtmPoint = addedUtmPoint;
			}
			else
			{
				_MinUtmPoint = new UtmPoint(
					Math.Min(addedUtmPoint.X, _MinUtmPoint.X),
					Math.Min(addedUtmPoint.Y, _MinUtmPoint.Y),
					Math.Min(addedUtmPoint.Z, _MinUtmPoint.Z),
					origZone);
				_MaxUtmPoint = new UtmPoint(
					Math.Max(addedUtmPoint.X, _MaxUtmPoint.X),
					Math.Max(addedUtmPoint.Y, _MaxUtmPoint.Y),
					Math.Max(addedUtmPoint.Z, _MaxUtmPoint.Z),
					origZone);
			}
		}
		
		/// <summary>
		/// 図形を構成する点の座標値が変更された時の、図形を構成する点から、ユニーク最小座標値、ユニーク最大座標値を更新
		/// </summary>
		/// <param name="point"></param>
		private void UpdatePointMinMaxOnChanged(UtmPoint newUtmPoint, UtmPoint oldUtmPoint)
		{
			UtmZone origZone = RefPoint.UtmPoint.Zone;
			UtmPoint newPoint = newUtmPoint.ChangeZone(origZone);
			UtmPoint oldPoint = oldUtmPoint.ChangeZone(origZone);

			// If the old position sat on a bound and moved inward, that bound may shrink, and only
			// a full rescan can find the new one. Otherwise a bound can only grow, so folding in
			// the new position is enough. For example, a minimum X of 0 held by a point that moves
			// to 5 forces a rescan, while a point at 3 moving to -2 sets the minimum to -2
			// directly.
			if (
				oldPoint.X == _MinUtmPoint.X && newPoint.X > _MinUtmPoint.X ||
				oldPoint.Y == _MinUtmPoint.Y && newPoint.Y > _MinUtmPoint.Y ||
				oldPoint.Z == _MinUtmPoint.Z && newPoint.Z > _MinUtmPoint.Z ||
				oldPoint.X == _MaxUtmPoint.X && newPoint.X < _MaxUtmPoint.X ||
				oldPoint.Y == _MaxUtmPoint.Y && newPoint.Y < _MaxUtmPoint.Y ||
				oldPoint.Z == _MaxUtmPoint.Z && newPoint.Z < _MaxUtmPoint.Z)
			{
				// While updates are suspended, the bounds keep their old values and the rescan is
				// deferred to ResumeUpdating.
				if (IsRecalcSuspending)
				{
					RecalcPointMinMaxNeeded = true;
				}
				else
				{
					RecalcPointMinMax();
				}
			}
			else
			{
				_MinUtmPoint = new UtmPoint(
					Math.Min(newPoint.X, _MinUtmPoint.X),
					Math.Min(newPoint.Y, _MinUtmPoint.Y),
					Math.Min(newPoint.Z, _MinUtmPoint.Z),
					origZone);
				_MaxUtmPoint = new UtmPoint(
					Math.Max(newPoint.X, _MaxUtmPoint.X),
					Math.Max(newPoint.Y, _MaxUtmPoint.Y),
					Math.Max(newPoint.Z, _MaxUtmPoint.Z),
					origZone);
			}
		}

		/// <summary>
		/// 図形を構成する点の削除後
		/// </summary>
		/// <param name="point"></param>
		private void UpdatePointMinMaxOnRemoving(GeoPoint point)
		{
			UtmZone origZone = RefPoint.UtmPoint.Zone;
			UtmPoint removedPoint = point.UtmPoint.ChangeZone(origZone);

			// If the removed point touches any bound on any axis, the bound may shrink, so a full
			// rescan is needed. This runs after the list removal, so the rescan no longer sees
			// the point.
			if (removedPoint.X == _MinUtmPoint.X || removedPoint.Y == _MinUtmPoint.Y || removedPoint.Z == _MinUtmPoint.Z ||
				removedPoint.X == _MaxUtmPoint.X || removedPoint.Y == _MaxUtmPoint.Y || removedPoint.Z == _MaxUtmPoint.Z)
			{
				if (IsRecalcSuspending)
				{
					RecalcPointMinMaxNeeded = true;
				}
				else
				{
					RecalcPointMinMax();
				}
			}
		}

		/// <summary>
		/// 図形に点が追加された時の、図形を構成する点から、一般統計（平均（重心）値等）を更新
		/// </summary>
		/// <param name="point"></param>
		private void UpdatePointStatsOnAdded(GeoPoint point, int count)
		{
			UtmZone origZone = RefPoint.UtmPoint.Zone;
			UtmPoint addedUtmPoint = point.UtmPoint.ChangeZone(origZone);

			// 点の数が1つならば座標値は点と同じ。
			if (count <= 1)
			{
				_AverageUtmPoint = addedUtmPoint.ChangeZone(origZone);
			}
			else
			{
				// Running mean avg + (x - avg)/n. For example, with avg 5 over two points, adding
				// 20 with n 3 gives 5 + 15/3 = 10.
				double x = _AverageUtmPoint.X + (addedUtmPoint.X - _AverageUtmPoint.X) / count;
				double y = _AverageUtmPoint.Y + (addedUtmPoint.Y - _AverageUtmPoint.Y) / count;
				double z = _AverageUtmPoint.Z + (addedUtmPoint.Z - _AverageUtmPoint.Z) / count;
				_AverageUtmPoint = new UtmPoint(x, y, z, origZone);
			}
		}

		/// <summary>
		/// 図形を構成する点の座標値が変更された時の、図形を構成する点から、一般統計（平均（重心）値等）を更新
		/// </summary>
		/// <param name="point"></param>
		private void UpdatePointStatsOnChanged(UtmPoint newUtmPoint, UtmPoint oldUtmPoint)
		{
			UtmZone origZone = RefPoint.UtmPoint.Zone;
			UtmPoint newPoint = newUtmPoint.ChangeZone(origZone);
			UtmPoint oldPoint = oldUtmPoint.ChangeZone(origZone);
			int count = Count;

			// 点の数が1つならば座標値は点と同じ。
			if (count <= 1)
			{
				_AverageUtmPoint = newPoint;
			}
			else
			{
				// The new mean is avg + (new - old)/n. Example: points at X 0 and 10 (avg 5);
				// moving 10 to 20 gives 5 + 10/2 = 10.
				double x = _AverageUtmPoint.X + (newPoint.X - oldPoint.X) / count;
				double y = _AverageUtmPoint.Y + (newPoint.Y - oldPoint.Y) / count;
				double z = _AverageUtmPoint.Z + (newPoint.Z - oldPoint.Z) / count;
				_AverageUtmPoint = new UtmPoint(x, y, z, origZone);
			}
		}

		/// <summary>
		/// 図形を構成する点の削除前
		/// </summary>
		/// <param name="point"></param>
		private void UpdatePointStatsOnRemoving(GeoPoint point)
		{
			UtmZone origZone = RefPoint.UtmPoint.Zone;
			UtmPoint removedPoint = point.UtmPoint.ChangeZone(origZone);
			// Called before the list removal, so Count still includes the point.
			int count = Count;

			// 点の数が1つならば座標値は点と同じ。
			if (count <= 1)
			{
				// Removing the only point resets the centroid to Zero.
				_AverageUtmPoint = UtmPoint.Zero;
			}
			else
			{
				// This subtracts (removed - avg)/(n - 1) with the pre-removal count n. Example: X
				// 0, 10, 20 (avg 10), removing 20 gives 10 - 10/2 = 5, the mean of the two left.
				double x = _AverageUtmPoint.X - (removedPoint.X - _AverageUtmPoint.X) / (count - 1);
				double y = _AverageUtmPoint.Y - (removedPoint.Y - _AverageUtmPoint.Y) / (count - 1);
				double z = _AverageUtmPoint.Z - (removedPoint.Z - _AverageUtmPoint.Z) / (count - 1);
				_AverageUtmPoint = new UtmPoint(x, y, z, origZone);
			}
		}

		/// <summary>
		/// 図形に点が追加された時の、図形を構成する点から、数値属性情報の最小最大値を更新
		/// </summary>
		/// <param name="point"></param>
		private void UpdateAttributeMinMaxOnAdded(GeoPoint point, int count)
		{
			// 点1つに対し属性は複数ある為、foreachでまとめた(名前が分かりやすい為、計算式は展開した)
			// 点の数が1つならば最小値と最大値は点と同じ。
			if (count <= 1)
			{
				// Values are read from the point's row at each info's AttributeIndex; the first
				// point seeds min and max for every attribute.
				foreach (NumericAttributeInfo key in _NumericAttributeInfo.Values)
				{
					key.StatInfo.MinValue = key.StatInfo.MaxValue = GetNumericAttributeValue(point, key);
				}
			}
			else
			{

				foreach (NumericAttributeInfo key in _NumericAttributeInfo.Values)
				{
					NumericAttributeStatInfo statInfo = key.StatInfo;
					float val = GetNumericAttributeValue(point, key);
					// Later points only widen the range; shrinking needs the rescan paths.
					statInfo.MinValue = Math.Min(val, statInfo.MinValue);
					statInfo.MaxValue = Math.Max(val, statInfo.MaxValue);
				}
			}
		}

		/// <summary>
		/// 図形を構成する点の削除後
		/// </summary>
		/// <param name="point"></param>
		private void UpdateAttributeMinMaxOnRemoving(GeoPoint point)
		{
			foreach (NumericAttributeInfo info in _NumericAttributeInfo.Values)
			{
				float val = GetNumericAttributeValue(point, info);
				NumericAttributeStatInfo statInfo = info.StatInfo;
				// A rescan is needed only when the removed value equals the current min or max.
				// This runs after the list removal, so the rescan reads only the remaining points,
				// while the removed point's own row still exists because RemoveNumericAttribute is
				// called later. When not suspended, it rescans all attributes once for each
				// attribute that matches.
				if (val == statInfo.MinValue || val == statInfo.MaxValue)
				{
					if (IsRecalcSuspending)
					{
						RecalcAttributeMinMaxNeeded = true;
					}
					else
					{
						RecalcAttributeMinMax();
					}
				}
			}
		}

		/// <summary>
		/// 図形を構成する点の追加後　移動平均、移動分散の技法である
		/// </summary>
		/// <param name="point"></param>
		private void UpdateAttributeStatsOnAdded(GeoPoint point, int count)
		{
			foreach (NumericAttributeInfo info in _NumericAttributeInfo.Values)
			{
				float val = GetNumericAttributeValue(point, info);
				NumericAttributeStatInfo statInfo = info.StatInfo;

				// The stored count follows the replay or add position passed in, not Count.
				statInfo.Count = count;

				if (count <= 1)
				{
					statInfo.Average = val;
					statInfo.SQAverage = (float)Math.Pow(val, 2);
					statInfo.Stdev = 0;
				}
				else
				{
					// The running means of the values and of their squares. The population
					// standard deviation is the square root of E[x²] - E[x]²: values 2 and 4 give
					// a mean of 3, a mean of squares of 10 and a deviation of √(10 - 9) = 1.
					statInfo.Average += (val - statInfo.Average) / count;
					statInfo.SQAverage += ((float)(Math.Pow(val, 2) - statInfo.SQAverage) / count);
					statInfo.Stdev = (float)Math.Sqrt(statInfo.SQAverage - Math.Pow(statInfo.Average, 2));
					// Float rounding can push the difference below zero, and the square root then
					// yields NaN, which is reset to 0 here.
					if (double.IsNaN(statInfo.Stdev) || double.IsInfinity(statInfo.Stdev))
					{
						statInfo.Stdev = 0; // Min値、Max値、Count値がバグっていることが多いため再方法が無い。
					}
				}
			}
		}

		/// <summary>
		/// 図形を構成する点の座標値が変更されたときの、図形を構成する点から、数値属性の一般統計（平均、分散）を更新
		/// </summary>
		/// <param name="newPoint"></param>
		/// <param name="oldPoint"></param>
		private void UpdateAttributeStatsOnChanged(GeoPoint newPoint, GeoPoint oldPoint)
		{
			foreach (NumericAttributeInfo info in _NumericAttributeInfo.Values)
			{
				float newVal = GetNumericAttributeValue(newPoint, info);
				float oldVal = GetNumericAttributeValue(oldPoint, info);
				NumericAttributeStatInfo statInfo = info.StatInfo;

				// The new value replaces the old one in both sums with the count unchanged. Values
				// 2 and 4 have a mean of 3; changing 4 to 6 gives 3 + 2/2 = 4.
				if (statInfo.Count <= 1)
				{
					statInfo.Average = newVal;
					statInfo.SQAverage = (float)Math.Pow(newVal, 2);
					statInfo.Stdev = 0;
				}
				else
				{
					statInfo.Average += (newVal - oldVal) / statInfo.Count;
					statInfo.SQAverage += ((float)(Math.Pow(newVal, 2) - Math.Pow(oldVal, 2)) / statInfo.Count);
					statInfo.Stdev = (float)Math.Sqrt(statInfo.SQAverage - Math.Pow(statInfo.Average, 2));
					if (double.IsNaN(statInfo.Stdev) || double.IsInfinity(statInfo.Stdev))
					{
						statInfo.Stdev = 0; // Min値、Max値、Count値がバグっていることが多いため再方法が無い。
					}
				}
			}
		}

		/// <summary>
		/// 図形を構成する点の削除前
		/// </summary>
		/// <param name="point"></param>
		private void UpdateAttributeStatsOnRemoving(GeoPoint point)
		{
			foreach (NumericAttributeInfo info in _NumericAttributeInfo.Values)
			{
				float val = GetNumericAttributeValue(point, info);
				NumericAttributeStatInfo statInfo = info.StatInfo;
				// The count stored before removal, n, as the formulas below require.
				float count = statInfo.Count;

				if (count <= 1)
				{
					statInfo.Average = 0;
					statInfo.SQAverage = 0;
					statInfo.Stdev = 0;
				}
				else
				{
					// Removal undoes the running mean with the pre-removal count n: avg' = avg -
					// (v - avg)/(n - 1). Example with values 2, 4, 6 (avg 4, n 3) removing 6: 4 -
					// (6-4)/2 = 3, the mean of the remaining points.
					statInfo.Average -= (val - statInfo.Average) / (count - 1);
					// The mean of squares is undone the same way as the mean, with n - 1 as the
					// divisor.
					statInfo.SQAverage -= ((float)(Math.Pow(val, 2) - statInfo.SQAverage) / (count - 1));
					statInfo.Stdev = (float)Math.Sqrt(statInfo.SQAverage - Math.Pow(statInfo.Average, 2));
					if (double.IsNaN(statInfo.Stdev) || double.IsInfinity(statInfo.Stdev))
					{
						statInfo.Stdev = 0; // Min値、Max値、Count値がバグっていることが多いため再方法が無い。
					}
				}
				// Count still includes the point because this runs before the list removal, so
				// Count - 1 is the size after it.
				statInfo.Count = Count - 1; // 実際に要素を削除
			}
		}

		protected void SetIsModified()
		{
			// Clearing restored makes ToString print the live ModifiedDateTime rather than the
			// timestamp read by Restore.
			_IsModified = true;
			ModifiedDateTime = Aid.Utility.Common.DateTimeProxy.Now;
			restored = false;
		}

		#endregion

		#region Public methods それ以外のメソッド 

		/// <summary>
		/// Always returns a fresh point, so AddNew and Restore never collide with an existing
		/// attribute row.
		/// </summary>
		public GeoPoint CreateNewPoint()
		{
			return new GeoPoint();
		}

		/// <summary>
		/// 初期化と更新とリストへの追加以外でコールしないこと
		/// </summary>
		/// <param name="point"></param>
		private void AddRawPoint(GeoPoint point)
		{
			// Only the first point stored while IsValid is false becomes the reference origin. The
			// code here only ever sets IsValid to true, so after Clear the old reference point
			// stays in place.
			_GeoPoints.Add(point);
			// IsValidのみここで操作。元々、ユニーク型の時代の名残り
			if (!IsValid)
			{
				if (RefPoint == null)
				{
					RefPoint = new GeoPoint();
				}
				this.RefPoint.OverWriteWith(point);
				IsValid = true;
			}
		}

			/// <summary>
			/// 任意の配列の点を追加する
			/// </summary>
			/// <param name="points">点の配列</param>
		public virtual void Add(GeoPoint[] points)
		{
			// Points that already have an attribute row are skipped silently. The others get a
			// zero-filled row, and each one raises PointAdded inside the lock with its index Count
			// - 1.
			lock (GeoPointAppendSyncRoot)
			{
				foreach (GeoPoint point in points)
				{
					if (AddNumericAttributes(point) == null)
					{
						continue;
					}
					AddRawPoint(point);
					UpdateOnAdded(point);
					SetIsModified();
					SendPointAddedMessage(Count - 1, point, null, null);
				}
			}
		}


		/// <summary>
		/// 変数のGeoPointで点を一つ追加する。その際、属性、属性情報、属性値を値コピーで追加する。
		/// このメソッドは、fastoutに対し値を返さない。
		/// </summary>
		/// <param name="point"></param>
		/// <param name="attrInfo"></param>
		/// <param name="attr"></param>
		public virtual void Add(GeoPoint point, Dictionary<string, NumericAttributeInfo> attrInfo, Dictionary<NumericAttributeInfo, float> attr)
		{
			NumericAttributeElement attrElems;
			// Same as the overload below, with the new row discarded.
			Add(point, attrInfo, attr, out attrElems);
		}

		/// <summary>
		/// 変数のGeoPointで点を一つ追加する。その際、属性、属性情報、属性値を値コピーで追加する。
		/// このメソッドは、返された属性値がnullでないことをもって成功と見做すことができる。
		/// </summary>
		/// <param name="point"></param>
		/// <param name="attrInfo"></param>
		/// <param name="attr"></param>
		/// <param name="attrElems">指定されたインデックスに対する属性値へのアクセスを構造的に形式化したもの</param>
		public virtual void Add(GeoPoint point, Dictionary<string, NumericAttributeInfo> attrInfo, Dictionary<NumericAttributeInfo, float> attr, out NumericAttributeElement attrElems)
		{
			lock (GeoPointAppendSyncRoot)
			{
				// A null result means the point is already present; the method then returns with
				// the out value null and nothing else changed.
				attrElems = AddNumericAttributes(point);
				if (attrElems == null)
				{
					return;
				}

				// The caller's keys are copied out so the loop works on a stable array.
				if (NumericAttriButeKeyBufferForAddNewPoint == null || NumericAttriButeKeyBufferForAddNewPoint.Length != attrInfo.Count)
				{
					NumericAttriButeKeyBufferForAddNewPoint = new string[attrInfo.Count];
				}
				attrInfo.Keys.CopyTo(NumericAttriButeKeyBufferForAddNewPoint, 0);

				// Values are matched by name: the caller's info is the key into attr, and this
				// shape's info of the same name gives the slot. Every key of attrInfo must also
				// exist here, and every caller info must be in attr, or the dictionary indexer
				// throws KeyNotFoundException. Attributes of this shape that attrInfo lacks stay
				// 0.
				for (int k = 0; k < NumericAttriButeKeyBufferForAddNewPoint.Length; k++)
				{
					string key = NumericAttriButeKeyBufferForAddNewPoint[k];
					NumericAttributeInfo info = attrInfo[key];
					NumericAttributeInfo info2 = this.NumericAttributeInfo[key];
					float value = attr[info];
					attrElems.SetNumericAttribute(info2.AttributeIndex, value);
				}

				AddRawPoint(point);
				UpdateOnAdded(point);
				SetIsModified();
			}
			// NumericAttributeInfoの情報が無くなっているかも知れないので、局原的に渡す方式に変更
			SendPointAddedMessage(Count - 1, point, attrInfo, attr);
		}


		/// <summary>
		/// 変数のGeoPointで点を一つ追加する。その際、属性、属性情報、属性値を値コピーで追加する。
		/// このメソッドは、fastoutに対し値を返さない。
		/// </summary>
		/// <param name="point"></param>
		/// <param name="attrInfo"></param>
		/// <param name="attr"></param>
		public virtual void Add(GeoPoint point, Dictionary<string, NumericAttributeInfo> attrInfo,
			NumericAttributeElement attrElemBase)
		{
			NumericAttributeElement attrElems;
			// Same as the overload below, with the new row discarded.
			Add(point, attrInfo, attrElemBase, out attrElems);
		}


		/// <summary>
		/// 変数のGeoPointで点を一つ追加する。その際、属性、属性情報、属性値を値コピーで追加する。
		/// このメソッドは、返された属性値がnullでないことをもって成功と見做すことができる。
		/// </summary>
		/// <param name="point"></param>
		/// <param name="attrInfo"></param>
		/// <param name="attr"></param>
		/// <param name="attrElems">指定されたインデックスに対する属性値へのアクセスを構造的に形式化したもの</param>
		public virtual void Add(GeoPoint point, Dictionary<string, NumericAttributeInfo> attrInfo,
			NumericAttributeElement attrElemBase, out NumericAttributeElement attrElems)
		{
			// NumericAttributeInfoの情報が無くなっているかも知れないので、局原的に渡す方式に変更
			Dictionary<NumericAttributeInfo, float> attr = new();

			lock (GeoPointAppendSyncRoot)
			{
				// A null result means the point is already present, and nothing else is done.
				attrElems = AddNumericAttributes(point);
				if (attrElems == null)
				{
					return;
				}

				if (NumericAttriButeKeyBufferForAddNewPoint == null || NumericAttriButeKeyBufferForAddNewPoint.Length != attrInfo.Count)
				{
					NumericAttriButeKeyBufferForAddNewPoint = new string[attrInfo.Count];
				}
				attrInfo.Keys.CopyTo(NumericAttriButeKeyBufferForAddNewPoint, 0);

				for (int k = 0; k < NumericAttriButeKeyBufferForAddNewPoint.Length; k++)
				{
					string key = NumericAttriButeKeyBufferForAddNewPoint[k];
					NumericAttributeInfo lbinfo = attrInfo[key];
					NumericAttributeInfo info = this.NumericAttributeInfo[key];
					// attrElemBase is read at the AttributeIndex of the caller's info, not by the
					// position of the key in attrInfo's enumeration order.
					float value = attrElemBase[lbinfo.AttributeIndex];
					// Each copied value is also recorded under the caller's info, so the
					// PointAdded event carries the caller's own definitions.
					attrElems.SetNumericAttribute(info.AttributeIndex, value);
					attr.Add(lbinfo, value);
				}

				AddRawPoint(point);
				UpdateOnAdded(point);
				SetIsModified();
			}
			// NumericAttributeInfoの情報が無くなっているかも知れないので、局原的に渡す方式に変更
			SendPointAddedMessage(Count - 1, point, attrInfo, attr);
		}

		/// <summary>
		/// 空の属性情報のままコレクションに放り込もうとするので、注意！と言わねばならぬ。
		/// </summary>
		/// <param name="point">点データ</param>
		public virtual void Add(GeoPoint point)
		{
			lock (GeoPointAppendSyncRoot)
			{
				// A point already in the shape has its attribute row; adding it again is dropped.
				if (AddNumericAttributes(point) == null)
				{
					return;
				}
				AddRawPoint(point);
				UpdateOnAdded(point);
				SetIsModified();
			}
			SendPointAddedMessage(Count - 1, point, null, null);
		}

		/// <summary>
		/// 受け取ったポイントデータに対し、属性情報・属性データを追加する。
		/// </summary>
		/// <param name="geoPoint">点データ</param>
		/// <returns>返却された属性値へのインデックス付きのケースクラス</returns>
		public NumericAttributeElement AddNumericAttributes(GeoPoint geoPoint)
		{
			// A null point throws. Otherwise the method returns a new row with one 0 for each
			// defined attribute, for example [0, 0, 0] with three attributes, or null when the
			// point already has a row; the add paths treat null as already added.
			if (geoPoint == null)
			{
				throw new ArgumentNullException();
			}

			NumericAttributeElement elem = null;
			if (!_NumericAttributeElementList.ContainsKey(geoPoint))
			{
				elem = new NumericAttributeElement();
				for (int i = 0; i < _NumericAttributeInfo.Count; i++)
				{
					elem.AddNumericAttribute(0);
				}
				_NumericAttributeElementList.Add(geoPoint, elem);
			}

			return elem;
		}

		public virtual GeoPoint AddNew(LatLonPoint llPoint)
		{
			// The point is always new, so its row is always created; the point is returned so the
			// caller can set attribute values on it.
			GeoPoint point = CreateNewPoint();
			point.LatLonPoint = llPoint;
			lock (GeoPointAppendSyncRoot)
			{
				AddNumericAttributes(point);
				AddRawPoint(point);
				UpdateOnAdded(point);
				SetIsModified();
			}
			SendPointAddedMessage(Count - 1, point, null, null);
			return point;
		}

		public virtual GeoPoint AddNew(UtmPoint utmPoint)
		{
			GeoPoint point = CreateNewPoint();
			point.UtmPoint = utmPoint;
			lock (GeoPointAppendSyncRoot)
			{
				AddNumericAttributes(point);
				AddRawPoint(point);
				UpdateOnAdded(point);
				SetIsModified();
			}
			SendPointAddedMessage(Count - 1, point, null, null);
			return point;
		}

		/// <summary>
		/// 指定した点データを、図形の指定したインデックスに挿入する
		/// ※ユニークPointSetと違い、イベントは全件に対して挿入されたことを知らせるように変更した。そういうもんだから。
		/// </summary>
		/// <param name="index">点が挿入される格納場所インデックス</param>
		/// <param name="geoPoint">挿入する点</param>
		public virtual void Insert(int index, GeoPoint point)
		{
			// The statistics do not depend on position, so inserting uses the same update path as
			// appending, with Count as the new total. The event reports the requested index rather
			// than Count - 1.
			lock (GeoPointAppendSyncRoot)
			{
				if (AddNumericAttributes(point) == null)
				{
					return;
				}
				InsertRawPoint(index, point);
				UpdateOnAdded(point);
				SetIsModified();
			}
			SendPointAddedMessage(index, point, null, null);
		}

		/// <summary>
		/// 指定した点データを、図形の指定したインデックスに挿入する
		/// </summary>
		/// <param name="geoPoint">挿入する点</param>
		private void InsertRawPoint(int index, GeoPoint point)
		{
			// The first point inserted while IsValid is false becomes the reference origin, as in
			// AddRawPoint.
			_GeoPoints.Insert(index, point);
			if (!IsValid) // IsValidのみここで操作。元々、ユニーク型の時代の名残り
			{
				if (RefPoint == null)
				{
					RefPoint = new GeoPoint();
				}
				this.RefPoint.OverWriteWith(point);
				IsValid = true;
			}
		}

		/// <summary>
		/// 配列を指定して、点データを削除する
		/// </summary>
		/// <param name="geoPoints"></param>
		public virtual void Remove(GeoPoint[] points)
		{
			// Points not in the shape are skipped here, whereas the single-point Remove throws for
			// them.
			foreach (GeoPoint point in points)
			{
				if (_GeoPoints.Contains(point))
				{
					Remove(point);
				}
			}
		}

		/// <summary>
		/// 図形を構成する点データの中から、指定した点データを削除する
		/// </summary>
		/// <param name="geoPoint"></param>
		public virtual void Remove(GeoPoint point)
		{
			lock (GeoPointRemovingSyncRoot)
			{
				// A point that is not in the shape throws ArgumentException.
				if (!_GeoPoints.Contains(point))
				{
					throw new ArgumentException();
				}

				// The index is taken before removal so the PointRemoving event can report it.
				// The running stats run while the point is still in the list; the min/max rescans
				// run after it has left the list, so they no longer see it.
				int i = _GeoPoints.IndexOf(point);
				// The removing event fires before any state changes, so handlers still see the
				// point at index i with its attribute row.
				SendPointRemovingMessage(i, point);
				UpdatePointStatsOnRemoving(point);
				UpdateAttributeStatsOnRemoving(point);
				// The list entry is removed first and the attribute row after it. The statistics
				// read that row, so it must outlive them.
				_GeoPoints.RemoveAt(i);
				// Stops listening to the point so that later moves of a removed point no longer
				// touch this shape's statistics.
				point.PointChanged -= this.OnPointChanged;
				UpdatePointMinMaxOnRemoving(point);
				UpdateAttributeMinMaxOnRemoving(point);
				RemoveNumericAttribute(point);
				SetIsModified();
			}
		}

		/// <summary>
		/// 図形を構成する点データの中から、指定したインデックスにある点データを削除する
		/// </summary>
		/// <param name="index">削除する点のインデックス</param>
		public virtual void RemoveAt(int index)
		{
			lock (GeoPointRemovingSyncRoot)
			{
				// Valid indices run from 0 to Count - 1; the steps after this follow the same
				// order as Remove.
				if (index < 0 || this.Count - 1 < index)
				{
					throw new ArgumentOutOfRangeException();

				}

				GeoPoint point = _GeoPoints[index];
				SendPointRemovingMessage(index, point);
				UpdatePointStatsOnRemoving(point);
				UpdateAttributeStatsOnRemoving(point);
				_GeoPoints.RemoveAt(index);
				point.PointChanged -= this.OnPointChanged;
				UpdatePointMinMaxOnRemoving(point);
				UpdateAttributeMinMaxOnRemoving(point);
				RemoveNumericAttribute(point);
				SetIsModified();
			}
		}

		/// <summary>
		/// 全ての点データを図形から削除する
		/// </summary>
		public virtual void Clear()
		{
			lock (GeoPointRemovingSyncRoot)
			{
				// ShapeClearing fires while the points are still present. The rows are then
				// dropped, the subscriptions removed and the list emptied, and each rescan takes
				// its empty branch: Zero bounds and centroid, and zero attribute statistics.
				// Attribute definitions, RefPoint and IsValid are kept.
				SendShapeClearingMessage();
				ClearNumericAttribute();
				foreach (GeoPoint point in _GeoPoints)
				{
					point.PointChanged -= this.OnPointChanged;
				}
				_GeoPoints.Clear();
				RecalcPointMinMax();
				RecalcAttributeMinMax();
				RecalcPointStats();
				RecalcAttributeStats();
				SetIsModified();
			}
		}

		/// <summary>
		/// 図形を構成する点データの中に、指定した点データが含まれるかどうかを返す
		/// </summary>
		/// <param name="geoPoint"></param>
		/// <returns></returns>
		public virtual bool Contains(GeoPoint point)
		{
			return _GeoPoints.Contains(point);
		}

		/// <summary>
		/// 図形を構成する点データの中から、指定した点データのインデックスを返す
		/// </summary>
		/// <param name="geoPoint"></param>
		/// <returns></returns>
		public virtual int IndexOf(GeoPoint point)
		{
			return _GeoPoints.IndexOf(point);
		}




		/// <summary>
		/// 参照座標が変更された時のイベント処理を行うデリゲート
		/// </summary>
		protected virtual void OnRefPointChanged(object sender, GeoPointPositionChangedMessagingEventArgs e)
		{
			// Bounds and centroid are stored in the reference zone, so only a zone change makes
			// them stale; a move within the same zone leaves them valid.
			if (e.UtmPoint.Zone != e.LastUtmPoint.Zone)
			{
				if (IsRecalcSuspending)
				{
					RecalcPointMinMaxNeeded = true;
				}
				else
				{
					RecalcPointMinMax();
				}

				if (IsRecalcSuspending)
				{
					RecalcPointStatsNeeded = true;
				}
				else
				{
					RecalcPointStats();
				}
			}
			// Any reference move marks the shape valid and is forwarded to RefPointChanged
			// subscribers.
			IsValid = true;
			SetIsModified();
			SendRefPointChangedMessage(e.UtmPoint, e.LastUtmPoint);
		}

		/// <summary>
		/// 図形内の任意の位置にある任意の点に対しイベント処理を行うデリゲート
		/// </summary>
		protected virtual void OnPointChanged(object sender, GeoPointPositionChangedMessagingEventArgs e)
		{
			// Only the position changed, so attribute statistics are untouched; the forwarded
			// event carries the new and old positions but not the point.
			UpdatePointMinMaxOnChanged(e.UtmPoint, e.LastUtmPoint);
			UpdatePointStatsOnChanged(e.UtmPoint, e.LastUtmPoint);
			SetIsModified();
			SendPointChangedMessage(e.UtmPoint, e.LastUtmPoint);
		}

		/// <summary>
		/// 大量の点を追加、変更、削除するような処理の前に、図形の更新処理を一旦停止させる
		/// </summary>
		public virtual void SuspendUpdating()
		{
			// Calls do not nest: a second suspend is ignored, and a single ResumeUpdating ends the
			// suspension. While suspended, incremental updates still run, and only full rescans
			// are replaced by flags.
			if (IsRecalcSuspending)
			{
				return;
			}

			IsRecalcSuspending = true;

			// The flags are cleared when suspension starts, so only rescans requested during this
			// suspension run on resume.
			RecalcPointMinMaxNeeded = false;
            RecalcAttributeMinMaxNeeded = false;

			RecalcPointStatsNeeded = false;
			RecalcAttributeStatsNeeded = false;
		}

		/// <summary>
		/// 大量の点を追加、変更、削除するような処理の後に、図形の更新処理を再開させる
		/// </summary>
		public virtual void ResumeUpdating()
		{
			if (!IsRecalcSuspending)
			{
				return;
			}

			// Suspension ends before the rescans run, so any code they call behaves as
			// unsuspended.
			IsRecalcSuspending = false;

			if (RecalcPointMinMaxNeeded)
			{
				RecalcPointMinMax();
			}

			if (RecalcAttributeMinMaxNeeded)
			{
				RecalcAttributeMinMax();
			}

			if (RecalcPointStatsNeeded)
			{
				RecalcPointStats();
			}

			if (RecalcAttributeStatsNeeded)
			{
				RecalcAttributeStats();
			}
		}

		/// <summary>
		/// 図形の明示的な更新メソッド
		/// </summary>
		public virtual void Update()
		{
			// Unconditional rebuild of all four statistic sets from the current points.
			RecalcPointMinMax();
			RecalcAttributeMinMax();

			RecalcPointStats();
			RecalcAttributeStats();
		}
		#endregion

		#region 標準ライブラリに対する不足を補うメソッド群 Explicit announcements concerning circumstance members 


		/// <summary>
		/// 自身の文字列表現を返す
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Concatenating a null header gives an empty string, so lines start with the tab
			// indents only.
			return ToString(null);
		}

		public string ToString(string header)
		{
			return ToString(header, true);
		}

		/// <summary>
		/// 自身の文字列表現を返す
		/// </summary>
		/// <param name="header"></param>
		/// <param name="includeRefPoint"></param>
		/// <returns></returns>
		public virtual string ToString(string header, bool includeRefPoint)
		{
			// The first line is the runtime type's full name, the same key that Restore looks up
			// first.
			var strb = new StringBuilder(header + GetType().FullName + CrlfString);

			//参照座標
			if (includeRefPoint)
			{
				AppendRefPoint(header, strb);
			}

			#region 一般(General)
			//形状全般
			strb.Append(header + "\tGeneral\r\n");
			strb.Append(header + "\t\tCreatedDateTime\tModifiedDateTime\tRefDirection\r\n");
			// Each section is written as a title line, a line of column names and a line of
			// values; Restore reads element 0 as the names and element 1 as the values. The one
			// stored timestamp fills both date columns.
			if (!restored)
			{
				strb.Append(header + "\t\t" + ModifiedDateTime.ToUTCString() + "\t" + ModifiedDateTime.ToUTCString() + "\t" + RefDirection.ToString(CultureInfo.InvariantCulture) + CrlfString);
			}
			else
			{
				DateTime restoredDateTime = DateTime.FromBinary(restoredModifiedDateTime); // 仕様の事情でbinaryになる
				strb.Append(header + "\t\t" + restoredDateTime.ToUTCString() + "\t" + restoredDateTime.ToUTCString() + "\t" + RefDirection.ToString(CultureInfo.InvariantCulture) + CrlfString);
			}

			strb.Append(header + "\tTermOfValidity\r\n");
			strb.Append(header + "\t\tIsValidFromMinDateTime\tValidFrom\tIsValidUntilMaxDateTime\tValidUntil\r\n");
			strb.Append(header + "\t\t" + _IsValidFromMinDateTime.ToString() + "\t" + _ValidFrom.ToUTCString() + "\t" + _IsValidUntilMaxDateTime.ToString() + "\t" + _ValidUntil.ToUTCString() + CrlfString);

			//点の統計情報
			AppendPointStats(header, strb);

			// 各図形固有の追加情報
			AppendAddtionalInfo(header, strb);
			#endregion

			// The lock keeps points and rows in place while they are written.
			lock (GeoPointRemovingSyncRoot)
			{
				//数値属性情報
				List<NumericAttributeInfo> sortedAttrInfo = SortedNumericAttributeInfo;
				// Attributes are listed in SortIndex order, and each point row writes its values
				// in that same order under the matching column names.
				AppendNumericAttributeInfo(header, strb, sortedAttrInfo);

				if (Count > 0)
				{
					// 点のプロパティ
					string propertiesHeader = "CreatedDateTime\tModifiedDateTime\tLat\tLon\tZ\tUtmX\tUtmY\tUtmZone";
					// One column name is added per attribute after the fixed position columns.
					foreach (NumericAttributeInfo info in sortedAttrInfo)
					{
						propertiesHeader += "\t" + info.Name;
					}

					#region 位置情報(Points)
					strb.Append(header + "\tPoints\r\n");
					strb.Append(header + "\t\t" + propertiesHeader + CrlfString);
					for (int i = 0; i < Count; i++)
					{
						GeoPoint point = _GeoPoints[i];
						NumericAttributeElement elem = GetNumericAttributes(point);
						strb.Append(header + "\t\t" + point.ToString() + "\t" + elem.ToString(sortedAttrInfo) + CrlfString);
					}
					#endregion
				}
			}

			return strb.ToString();
		}

		protected void AppendRefPoint(string header, StringBuilder strb)
		{
			if (strb == null)
			{
				throw new ArgumentNullException();
			}

			#region 位置情報(参照点(RefPoint))
			strb.Append(header + "\tRefPoint\r\n");
			strb.Append(header + "\t\tCreatedDateTime\tModifiedDateTime\tLat\tLon\tZ\tUtmX\tUtmY\tUtmZone\r\n");
			// The reference point has its own section so that Restore can find it under the key
			// RefPoint.
			strb.Append(header + "\t\t" + RefPoint.ToString() + CrlfString);
			#endregion
		}


		/// <summary>
		/// 点に関する統計情報をストリングに追加する。
		/// </summary>
		/// <param name="header"></param>
		/// <param name="strb"></param>
		/// <returns></returns>
		protected void AppendPointStats(string header, StringBuilder strb)
		{
			// Three rows, for UTM X, Y and Z, each with the point count, min, max and mean; the
			// invariant culture keeps '.' as the decimal separator in every locale.
			strb.Append(header + "\tPointStats\r\n");
			strb.Append(header + "\t\tName\tCount\tMin\tMax\tAverage\tCaption\r\n");
			strb.Append(header + "\t\tUtmX\t" + Count.ToString(CultureInfo.InvariantCulture) + "\t" + MinUtmPoint.X.ToString(CultureInfo.InvariantCulture) + "\t" + MaxUtmPoint.X.ToString(CultureInfo.InvariantCulture) + "\t" + AverageUtmPoint.X.ToString(CultureInfo.InvariantCulture) + "\t" + "UtmX座標" + CrlfString);
			strb.Append(header + "\t\tUtmY\t" + Count.ToString(CultureInfo.InvariantCulture) + "\t" + MinUtmPoint.Y.ToString(CultureInfo.InvariantCulture) + "\t" + MaxUtmPoint.Y.ToString(CultureInfo.InvariantCulture) + "\t" + AverageUtmPoint.Y.ToString(CultureInfo.InvariantCulture) + "\t" + "UtmY座標" + CrlfString);
			strb.Append(header + "\t\tUtmZ\t" + Count.ToString(CultureInfo.InvariantCulture) + "\t" + MinUtmPoint.Z.ToString(CultureInfo.InvariantCulture) + "\t" + MaxUtmPoint.Z.ToString(CultureInfo.InvariantCulture) + "\t" + AverageUtmPoint.Z.ToString(CultureInfo.InvariantCulture) + "\t" + "UtmZ座標" + CrlfString);
		}

		/// <summary>
		/// 各図形固有の追加情報をストリングに追加する。
		/// </summary>
		/// <param name="header"></param>
		/// <param name="strb"></param>
		/// <returns></returns>
		protected virtual void AppendAddtionalInfo(string header, StringBuilder strb)
		{
		}

		/// <summary>
		/// 数値属性情報をストリングに追加する。
		/// </summary>
		/// <param name="header"></param>
		/// <param name="strb"></param>
		/// <returns></returns>
		protected void AppendNumericAttributeInfo(string header, StringBuilder strb, List<NumericAttributeInfo> sortedAttrInfo)
		{
			// The section is omitted when no attributes are defined.
			if ((sortedAttrInfo != null) && (sortedAttrInfo.Count > 0))
			{
				strb.Append(header + "\tNumericAttributeStats\r\n");
				strb.Append(header + "\t\tName\tUnit\tFormat\tCaption\tAttributeIndex\tSortIndex\tCount\tMinValue\tMaxValue\tAverage\tSqAverage\tStdev\r\n");
				foreach (NumericAttributeInfo info in sortedAttrInfo)
				{
					strb.Append(header + "\t\t" + info.ToString() + CrlfString);
				}
			}
		}

		/// <summary>
		/// 文字列から復元
		/// </summary>
		/// <param name="str"></param>
		public void Restore(string str)
		{
			// Decodes the tab-separated text into nested dictionaries and lists, then restores
			// from that table.
			var stringTable = Aid.Utility.TabSeparatedValuesHandler.DecodeTsvStringToRestore(str, 1);
			Restore(stringTable);
		}

		private bool restored = false;
		private long restoredModifiedDateTime;
		/// <summary>
		/// Dictionary&lt;string, object&gt;から復元
		/// </summary>
		/// <param name="table"></param>
		public virtual void Restore(Dictionary<string, object> srcTable)
		{
			Dictionary<string, object> table = null;

			string typename = this.GetType().FullName;

			if (srcTable != null)
			{
				// The section named after this runtime type is preferred; otherwise the first
				// value that is a dictionary is used. With no table, the method returns and the
				// shape is unchanged.
				if (srcTable.ContainsKey(typename))
				{
					table = srcTable[typename] as Dictionary<string, object>;
				}
				else if (srcTable.Count > 0)
				{
					foreach (object value in srcTable.Values)
					{
						table = value as Dictionary<string, object>;
						if (table != null)
						{
							break;
						}
					}
				}
			}

			if (table == null) { return; }



			// 一般(General)
			string key = "General";
			if (table != null && table.ContainsKey(key))
			{
				// Each section maps its own name to a list whose element 0 holds the column names
				// and element 1 the values.
				Dictionary<string, object> obj = table[key] as Dictionary<string, object>;

				List<object> paramValList = null;
				if (obj.ContainsKey(key))
				{
					paramValList = obj[key] as List<object>;
				}

				if (paramValList != null && paramValList.Count >= 2)
				{
					string[] paramList = (string[])paramValList[0]; // プロパティ名 
					string[] valueList = (string[])paramValList[1]; // 値
					// Names and values are paired up to the shorter array.
					for (int i = 0; i < Math.Min(paramList.Length, valueList.Length); i++)
					{
						string param = paramList[i]; // プロパティ名
						string value = valueList[i]; // 値

						try
						{
							switch (param)
							{
								case "CreatedDateTime":
								case "ModifiedDateTime":
									DateTime parsedDateTime = DateTime.MinValue;
									// Values ending in Z go through ToLocalDateTime; others are
									// parsed with the invariant culture. Created and Modified
									// write the same field, so the later column wins.
									if (value.EndsWith("Z", StringComparison.Ordinal))
									{
										parsedDateTime = value.ToLocalDateTime(); // Birdが使用するのはUTCのみなので、ローカルタイムに愚直に変換する
									}
									else
									{
										parsedDateTime = Convert.ToDateTime(value, CultureInfo.InvariantCulture); // 王のやり方に合わせる
									}
									// Kept as a binary long so that ToString can rebuild it with
									// DateTime.FromBinary.
									restoredModifiedDateTime = parsedDateTime.ToBinary(); // DateTime.FromBinaryで使う
									break;
								case "RefDirection":
									// This goes through the property setter, which stamps the
									// shape as modified.
									RefDirection = Convert.ToDouble(value, CultureInfo.InvariantCulture);
									break;
							}
						}
						catch (InvalidCastException)
						{ }
					}
				}
			}

			// 項目の有効期限
			key = "TermOfValidity";
			if (table != null && table.ContainsKey(key))
			{
				Dictionary<string, object> obj = table[key] as Dictionary<string, object>;

				List<object> paramValList = null;
				if (obj.ContainsKey(key))
				{
					paramValList = obj[key] as List<object>;
				}

				if (paramValList != null && paramValList.Count >= 2)
				{
					string[] paramList = (string[])paramValList[0]; // プロパティ名 
					string[] valueList = (string[])paramValList[1]; // 値
					for (int i = 0; i < Math.Min(paramList.Length, valueList.Length); i++)
					{
						string param = paramList[i]; // プロパティ名
						string value = valueList[i]; // 値

						try
						{
							switch (param)
							{
								case "IsValidFromMinDateTime":
									// The term fields are written straight to their backing
									// fields, so the values are taken as written, without the
									// setters' adjustments or a modified stamp.
									_IsValidFromMinDateTime = Convert.ToBoolean(value);
									break;
								case "ValidFrom":
									if (value.EndsWith("Z", StringComparison.Ordinal))
									{
										_ValidFrom = value.ToLocalDateTime(); // Birdが使用するのはUTCのみなので、ローカルタイムに愚直に変換する
									}
									else
									{
										_ValidFrom = Convert.ToDateTime(value, CultureInfo.InvariantCulture); // 王のやり方に合わせる
									}
									break;
								case "IsValidUntilMaxDateTime":
									_IsValidUntilMaxDateTime = Convert.ToBoolean(value);
									break;
								case "ValidUntil":
									if (value.EndsWith("Z", StringComparison.Ordinal))
									{
										_ValidUntil = value.ToLocalDateTime(); // Birdが使用するのはUTCのみなので、ローカルタイムに愚直に変換する
									}
									else
									{
										_ValidUntil = Convert.ToDateTime(value, CultureInfo.InvariantCulture); // 王のやり方に合わせる
									}
									break;
							}
						}
						catch (InvalidCastException)
						{ }
						catch (FormatException)
						{ }
					}
				}
			}




			// 数値属性情報(NumericAttributeInfo)
			RestoreNumericAttributeInfo(table);


			// 位置(Points)
			key = "Points";
			// Attributes were restored just before this, so each point added below gets a row
			// sized to all of them, and its values can be filled by column name.
			if (table.ContainsKey(key))
			{
				// The section may be the list itself or a dictionary that wraps the list under the
				// same key.
				List<object> obj = table[key] as List<object>;
				Dictionary<string, object> table2 = table[key] as Dictionary<string, object>;
				if (table2 != null && table2.ContainsKey(key))
				{
					obj = table2[key] as List<object>;
				}

				if (obj != null && obj.Count >= 2)
				{
					// Row 0 holds the column names, and each later row is one point.
					string[] paramList = (string[])obj[0];
					for (int j = 1; j < obj.Count; j++)
					{
						string[] datas = (string[])obj[j];
						GeoPoint geoPoint = CreateNewPoint();
						geoPoint.Restore(paramList, datas);
						// Add raises PointAdded while the new row is still all zeros; the values
						// are filled in afterwards.
						this.Add(geoPoint);

						//先勝ち方式で重複しない属性情報を登録する
						for (int i = 0; i < Math.Min(paramList.Length, datas.Length); i++)
						{
							// Columns whose names match an attribute are parsed as
							// invariant-culture floats and written straight into the row, skipping
							// the running statistics; Update at the end rebuilds them. Position
							// and date columns are left to GeoPoint.Restore.
							if (this._NumericAttributeInfo.ContainsKey(paramList[i]))
							{
								NumericAttributeInfo info = this._NumericAttributeInfo[paramList[i]];
								NumericAttributeElement elem = this._NumericAttributeElementList[geoPoint];
								float value = Convert.ToSingle(datas[i], CultureInfo.InvariantCulture);
								elem.SetNumericAttribute(info.AttributeIndex, value);
							}
						}
					}
				}
			}

			// 参照座標(RefPoint)
			key = "RefPoint";
			if (table.ContainsKey(key))
			{
				Dictionary<string, object> obj = table[key] as Dictionary<string, object>;
				List<object> pointPropList = null;
				if (obj.ContainsKey(key))
				{
					pointPropList = obj[key] as List<object>;
				}

				if (pointPropList != null && pointPropList.Count >= 2)
				{
					string[] paramList = (string[])pointPropList[0];
					string[] valueList = (string[])pointPropList[1];
					RefPoint.Restore(paramList, valueList);
				}
			}


			// 念の為
			var removePointList = new List<GeoPoint>(_GeoPoints);
			// Iterates over a copy because Remove changes _GeoPoints.
			foreach (GeoPoint point in removePointList)
			{
				// ダメなデータは、読み込まない予定。
				// -90 <= Lat <= 90, -360 <= Lon <= 360
				// ZとUTM系はさすがに対応不能なので、保持している数値をそのまま書くことにする
				if ((point.LatLonPoint.Lat < -90) || (90 < point.LatLonPoint.Lat))
				{
					// Points with latitude outside ±90 or longitude outside ±360 are dropped.
					Remove(point);
				}
				else if ((point.LatLonPoint.Lon < -360) || (360 < point.LatLonPoint.Lon))
				{
					Remove(point);
				}
			}

			// A reference point outside the same ranges takes the first point's latitude and
			// longitude, or LatLonPoint.Zero when the shape is empty.
			if ((RefPoint != null) && (((RefPoint.LatLonPoint.Lat < -90) || (90 < RefPoint.LatLonPoint.Lat)) ||
				((RefPoint.LatLonPoint.Lon < -360) || (360 < RefPoint.LatLonPoint.Lon))))
			{
				if (0 < Count)
				{
					RefPoint.LatLonPoint = this[0].LatLonPoint;
				}
				else
				{
					RefPoint.LatLonPoint = LatLonPoint.Zero;
				}
			}

			// Statistics are rebuilt from the restored data. SetIsModified clears restored, so the
			// flag is set only after it, keeping the restored timestamp for ToString.
			Update();
			SetIsModified();

			restored = true;
		}

		/// <summary>
		/// 数値属性情報の復元
		/// </summary>
		/// <param name="table"></param>
		protected void RestoreNumericAttributeInfo(Dictionary<string, object> table)
		{
			// Rows whose name is already registered are skipped, so the first definition of a name
			// wins.
			string key = "NumericAttributeStats";
			if (table.ContainsKey(key))
			{
				List<object> obj = table[key] as List<object>;
				Dictionary<string, object> table2 = table[key] as Dictionary<string, object>;
				if (table2 != null && table2.ContainsKey(key))
				{
					obj = table2[key] as List<object>;
				}

				if (obj != null && obj.Count >= 2)
				{
					string[] paramList = (string[])obj[0];
					for (int i = 1; i < obj.Count; i++)
					{
						string[] valueList = (string[])obj[i];

						NumericAttributeInfo info = new NumericAttributeInfo();
						info.Restore(paramList, valueList);

						if (!_NumericAttributeInfo.ContainsKey(info.Name))
						{
							// attrIndexはRestore済みなので、別のコードで狂わないよう、AddNumericAttributeInfoFromを使わない
							AddNumericAttributeInfo(info, false);
						}
					}
				}
			}
		}
		#endregion

		#region 要るかどうかはさておき、機会があれば配置しておこう
		public event EventHandler<NumericAttributeInfoMessagingEventArgs> NumericAttributeInfoAdded
		{
			add
			{
				_NumericAttributeInfoAdded += value;
			}
			remove
			{
				_NumericAttributeInfoAdded -= value;
			}
		}
		/// <summary>
		/// Declared private, so only code inside this class can subscribe.
		/// </summary>
		private event EventHandler<NumericAttributeInfoMessagingEventArgs> NumericAttributeInfoRemoved
		{
			add
			{
				_NumericAttributeInfoRemoved += value;
			}
			remove
			{
				_NumericAttributeInfoRemoved -= value;
			}
		}
		/// <summary>
		/// Declared private like NumericAttributeInfoRemoved.
		/// </summary>
		private event EventHandler<NumericAttributeInfoMessagingEventArgs> NumericAttributeInfoChanged
		{
			add
			{
				_NumericAttributeInfoChanged += value;
			}
			remove
			{
				_NumericAttributeInfoChanged -= value;
			}
		}

		public event EventHandler<NumericAttributeChangedMessagingEventArgs> NumericAttributeChanged
		{
			add
			{
				_NumericAttributeChanged += value;
			}
			remove
			{
				_NumericAttributeChanged -= value;
			}
		}

		public event EventHandler<GeoPointMessagingEventArgs> PointAdded
		{
			add
			{
				_PointAdded += value;
			}
			remove
			{
				_PointAdded -= value;
			}
		}

		public event EventHandler<GeoPointPositionChangedMessagingEventArgs> PointChanged
		{
			add
			{
				_PointChanged += value;
			}
			remove
			{
				_PointChanged -= value;
			}
		}

		public event EventHandler<GeoPointMessagingEventArgs> PointRemoving
		{
			add
			{
				_PointRemoving += value;
			}
			remove
			{
				_PointRemoving -= value;
			}
		}

		public event EventHandler<GeoPointPositionChangedMessagingEventArgs> RefPointChanged
		{
			add
			{
				_RefPointChanged += value;
			}
			remove
			{
				_RefPointChanged -= value;
			}
		}

		public event EventHandler<MessagingEventArgs> ShapeClearing
		{
			add
			{
				_ShapeClearing += value;
			}
			remove
			{
				_ShapeClearing -= value;
			}
		}
		#endregion

		#region Protected methods
		#region 各イベントハンドラ

		protected void SendNumericAttributeChangedMessage(GeoPoint geoPoint, NumericAttributeInfo info, float val, float lastVal)
		{
			if (_NumericAttributeChanged != null)
			{
				NumericAttributeChangedMessagingEventArgs e = new NumericAttributeChangedMessagingEventArgs(geoPoint, info, val, lastVal);
				// Handlers run one after another with one shared args object; an exception from
				// one handler stops the rest.
				foreach (EventHandler<NumericAttributeChangedMessagingEventArgs> action in _NumericAttributeChanged.GetInvocationList())
				{
                    action(this, e);
                }
				e = null;
			}
		}

		/// <summary>
		/// attrInfo and attr are null on the add paths that take no explicit values.
		/// </summary>
		protected void SendPointAddedMessage(int index, GeoPoint point,
			Dictionary<string, NumericAttributeInfo> attrInfo, Dictionary<NumericAttributeInfo, float> attr)
		{
			if (_PointAdded != null)
			{
                GeoPointMessagingEventArgs e = new GeoPointMessagingEventArgs(index, point, attrInfo, attr);
				foreach (EventHandler<GeoPointMessagingEventArgs> action in _PointAdded.GetInvocationList())
				{
                    action(this, e);
                }
				e = null;
			}
		}

		protected void SendPointChangedMessage(UtmPoint utmPoint, UtmPoint lastUtmPoint)
		{
			if (_PointChanged != null)
			{
				GeoPointPositionChangedMessagingEventArgs e = new GeoPointPositionChangedMessagingEventArgs(utmPoint, lastUtmPoint);
				foreach (EventHandler<GeoPointPositionChangedMessagingEventArgs> action in _PointChanged.GetInvocationList())
				{
					action(this, e);
				}
				e = null;
			}
		}

		protected void SendPointRemovingMessage(int index, GeoPoint point)
		{
			if (_PointRemoving != null)
			{
				// The removing event never carries attribute dictionaries.
				GeoPointMessagingEventArgs e = new GeoPointMessagingEventArgs(index, point, null, null);
				foreach (EventHandler<GeoPointMessagingEventArgs> action in _PointRemoving.GetInvocationList())
				{
					action(this, e);
				}
				e = null;
			}
		}


		protected void SendRefPointChangedMessage(UtmPoint utmPoint, UtmPoint lastUtmPoint)
		{
			if (_RefPointChanged != null)
			{
				GeoPointPositionChangedMessagingEventArgs e = new GeoPointPositionChangedMessagingEventArgs(utmPoint, lastUtmPoint);
				foreach (EventHandler<GeoPointPositionChangedMessagingEventArgs> action in _RefPointChanged.GetInvocationList())
				{
					action(this, e);
				}
				e = null;
			}
		}

		protected void SendShapeClearingMessage()
		{
			if (_ShapeClearing != null)
			{
				ShapeClearingMessagingEventArgs e = new ShapeClearingMessagingEventArgs();
				foreach (EventHandler<MessagingEventArgs> action in _ShapeClearing.GetInvocationList())
				{
					action(this, e);
				}
				e = null;
			}
		}
		#endregion

		#region 属性値の追加、削除、一致比較
		/// <summary>
		/// 受け取ったポイントデータに対し、数値属性の値を任意に追加する。
		/// </summary>
		/// <param name="geoPoint"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public void AddNumericAttribute(GeoPoint geoPoint, float val)
		{
			if (geoPoint == null)
			{
				throw new ArgumentNullException();
			}
			if (!_NumericAttributeElementList.ContainsKey(geoPoint))
			{
				throw new ArgumentException();
			}
			// Appends to the end of the point's row; AddNumericAttributeInfo uses this to add a
			// new column. A point without a row throws ArgumentException.
			_NumericAttributeElementList[geoPoint].AddNumericAttribute(val);
		}

		/// <summary>
		/// 受け取ったポイントデータに対し、指定されたインデックスにある数値属性の値を削除する。
		/// </summary>
		/// <param name="geoPoint"></param>
		private void RemoveNumericAttribute(GeoPoint geoPoint, int index)
		{
			if (geoPoint == null)
			{
				throw new ArgumentNullException();
			}

			if (!_NumericAttributeElementList.ContainsKey(geoPoint))
			{
				throw new ArgumentException();
			}

			var caseCls = _NumericAttributeElementList[geoPoint];

			// The index is checked against the row's own length, not the attribute count.
			if (index < 0 || caseCls.Count <= index)
			{
				throw new ArgumentOutOfRangeException();
			}

			caseCls.RemoveNumericAttributeAt(index);
		}

		/// <summary>
		/// 受け取ったポイントデータに対し、数値属性の値を削除する。
		/// </summary>
		/// <param name="geoPoint"></param>
		private void RemoveNumericAttribute(GeoPoint geoPoint)
		{
			if (geoPoint == null)
			{
				throw new ArgumentNullException();
			}
			if (!_NumericAttributeElementList.ContainsKey(geoPoint))
			{
				throw new ArgumentException();
			}
			// Drops the point's whole row; Remove and RemoveAt call this last, after the
			// statistics have read it.
			_NumericAttributeElementList.Remove(geoPoint);
		}



		/// <summary>
		/// 数値属性の値をクリアする。
		/// </summary>
		private void ClearNumericAttribute()
		{
			// Drops every row at once; Clear calls this before emptying the point list.
			_NumericAttributeElementList.Clear();
		}


		/// <summary>
		/// 受け取ったポイントデータに対し、数値属性の値を取得する。
		/// </summary>
		/// <param name="geoPoint"></param>
		/// <returns></returns>
		public NumericAttributeElement GetNumericAttributes(GeoPoint geoPoint)
		{
			if (geoPoint == null)
			{
				throw new ArgumentNullException();
			}
			NumericAttributeElement elem;
			// An unknown point throws ArgumentException instead of returning null.
			if (!_NumericAttributeElementList.TryGetValue(geoPoint, out elem))
			{
				throw new ArgumentException();
			}
			return elem;
		}

		/// <summary>
		/// 受け取ったポイントデータに対し、指定された属性情報の値を取得する。
		/// </summary>
		/// <param name="geoPoint"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		public float GetNumericAttributeValue(GeoPoint geoPoint, NumericAttributeInfo info)
		{
			if (info == null)
			{
				throw new ArgumentNullException();
			}
			return GetNumericAttributeValue(geoPoint, info.AttributeIndex);
		}

		public float GetNumericAttributeValue(GeoPoint geoPoint, int attrInfoIndex)
		{

			if (geoPoint == null)
			{
				throw new ArgumentNullException();
			}

			// The index must be below the number of defined attributes.
			if (attrInfoIndex < 0 || _NumericAttributeInfo.Count <= attrInfoIndex)
			{
				throw new ArgumentOutOfRangeException();
			}

			NumericAttributeElement elem = GetNumericAttributes(geoPoint);
			if (elem == null)
			{
				throw new InvalidOperationException();
			}
			return elem[attrInfoIndex];
		}


		public float GetNumericAttributeValueFromName(GeoPoint geoPoint, string name)
		{
			if (geoPoint == null)
			{
				throw new ArgumentNullException();
			}

			NumericAttributeInfo info = GetNumericAttributeInfo(name);
			if (info == null)
			{
				// An unknown or empty name throws ArgumentNullException.
				throw new ArgumentNullException();
			}

			return GetNumericAttributeValue(geoPoint, info);
		}

		/// <summary>
		/// 受け取ったポイントデータに対し、指定された属性情報の値を取得する。
		/// </summary>
		/// <param name="geoPoint"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		public bool TryGetNumericAttributeValue(GeoPoint geoPoint, string attrInfoName, out float attr)
		{
			// Returns false, leaving attr at 0, for a null point or an unknown name.
			attr = 0;
			if (geoPoint == null)
			{
				return false;
			}

			if (!ContainsNumericAttributeInfo(attrInfoName))
			{
				return false;
			}
			NumericAttributeInfo info = GetNumericAttributeInfo(attrInfoName);
			attr = GetNumericAttributeValue(geoPoint, info);
			return true;
		}

		/// <summary>
		/// 受け取ったポイントデータに対し、指定された属性情報の値を整数値として取得する。
		/// TryGetNumericAttributeValueをFloatを通した上でない整数へキャストしている為、
		/// ILWarning121008対策,
		/// </summary>
		/// <param name="geoPoint"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		public bool TryGetNumericAttributeValueAsInt32(GeoPoint geoPoint, string attrInfoName, out int attr)
		{
			attr = 0;
			if (geoPoint == null)
			{
				return false;
			}

			if (!ContainsNumericAttributeInfo(attrInfoName))
			{
				return false;
			}
			NumericAttributeInfo info = GetNumericAttributeInfo(attrInfoName);
			float f = GetNumericAttributeValue(geoPoint, info);
			// The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
			attr = ((int)f);
			return true;
		}


		/// <summary>
		/// 受け取ったポイントデータに対し、指定された属性情報の値を設定する。
		/// </summary>
		/// <param name="geoPoint"></param>
		/// <param name="info"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public void SetNumericAttributeValue(GeoPoint geoPoint, string attrInfoName, float val)
		{
			if (geoPoint == null)
			{
				throw new ArgumentNullException();
			}

			if (!_NumericAttributeInfo.ContainsKey(attrInfoName))
			{
				throw new ArgumentException();
			}

			SetNumericAttributeValue(geoPoint, _NumericAttributeInfo[attrInfoName], val);
		}

		/// <summary>
		/// 受け取ったポイントデータに対し、指定された属性情報の値を設定する。
		/// </summary>
		/// <param name="geoPoint"></param>
		/// <param name="info"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public void SetNumericAttributeValue(GeoPoint geoPoint, NumericAttributeInfo info, float val)
		{
			if (geoPoint == null)
			{
				throw new ArgumentNullException();
			}

			if (info == null)
			{
				throw new ArgumentNullException();
			}

			// The info must be registered under its name; its own AttributeIndex then selects the
			// slot.
			if (!_NumericAttributeInfo.ContainsKey(info.Name))
			{
				throw new InvalidOperationException();
			}

			NumericAttributeElement elem = GetNumericAttributes(geoPoint);
			if (elem == null)
			{
				throw new InvalidOperationException();
			}

			// The slot must exist in this point's row.
			if (info.AttributeIndex < 0 || elem.Count <= info.AttributeIndex)
			{
				throw new InvalidOperationException();
			}

			float oldVal = elem[info.AttributeIndex];
			elem[info.AttributeIndex] = val;

			// Statistics and the change event follow only when the value actually differs.
			if (val != oldVal)
			{
				UpdateNumericAttributeStat(geoPoint, info, val, oldVal);
			}
		}

		/// <summary>
		/// 受け取ったポイントデータに対し、指定された属性情報の数値統計値を更新する。
		/// </summary>
		/// <param name="geoPoint"></param>
		/// <param name="info"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		private void UpdateNumericAttributeStat(GeoPoint geoPoint, NumericAttributeInfo info, float val, float oldVal)
		{
			NumericAttributeStatInfo stat = info.StatInfo;

			// Min,Max,Average,SQAverage,Stdevの順に計算する。移動平均の伝統技法


			if (oldVal == stat.MinValue && val > stat.MinValue || oldVal == stat.MaxValue && val < stat.MaxValue)
			{
				if (IsRecalcSuspending)
				{
					RecalcAttributeMinMaxNeeded = true;
				}
				else
				{
					RecalcAttributeMinMax();
				}
			}
			else
			{
				stat.MinValue = Math.Min(val, stat.MinValue);
				stat.MaxValue = Math.Max(val, stat.MaxValue);
			}

			// The count is refreshed from Count before the mean update.
			stat.Count = Count;


			float count = stat.Count;
			if (count <= 1)
			{
				stat.Average = val;
				stat.SQAverage = (float)Math.Pow(val, 2);
				stat.Stdev = 0;
			}
			else
			{
				// The old value is swapped for the new one in the mean: values 2, 4 and 6 have a
				// mean of 4, and changing 6 to 9 gives 4 + 3/3 = 5.
				stat.Average += ((val - oldVal) / count);
				stat.SQAverage += ((float)(Math.Pow(val, 2) - Math.Pow(oldVal, 2)) / count);
				stat.Stdev = (float)Math.Sqrt(stat.SQAverage - Math.Pow(stat.Average, 2));
				if (Double.IsNaN(stat.Stdev) || Double.IsInfinity(stat.Stdev))
				{
					stat.Stdev = 0; // Min値、Max値、Count値がバグっていることが多いため再方法が無い。
				}
			}

			// Stamps the shape as modified and sends the new and old values to
			// NumericAttributeChanged subscribers.
			SetIsModified();
			SendNumericAttributeChangedMessage(geoPoint, info, val, oldVal);
		}
		#endregion
		#endregion
		#region IEnumerable メンバ

		/// <summary>
		/// 図形を構成する点データの総数
		/// </summary>
		public virtual int Count => _GeoPoints.Count;

		private void CopyTo(GeoPoint[] geoPoints, int index)
		{
			_GeoPoints.CopyTo(geoPoints, index);
		}

		private void CopyTo(int index, GeoPoint[] geoPoints, int geoPointsIndex, int count)
		{
			_GeoPoints.CopyTo(index, geoPoints, geoPointsIndex, count);
		}

		/// <summary>
		/// GeoPointのリストを返す
		/// </summary>
		/// <returns></returns>
		public IEnumerator GetEnumerator()
		{
			// Returns the list's own enumerator, so adding or removing points during enumeration
			// throws InvalidOperationException.
			return _GeoPoints.GetEnumerator();
		}

		#endregion

		/// <summary>
		/// 与えられた文字列に応じた図形を生成する。
		/// 図形を指定する文字列が存在しない場合は、nullを返す。
		/// </summary>
		/// <param name="typeName"></param>
		/// <returns></returns>
		public static Shape CreateFrom(string typeName)
		{
			if (string.IsNullOrEmpty(typeName))
			{
				return null;
			}

			// Only the last dotted segment is matched, so a full name such as Aid.GeoInfo.Polygon
			// and the short name Polygon both work. Matching is case-sensitive, and unknown names
			// return null.
			string[] typeNameList = typeName.Split('.');

			Shape shape = null;
			switch (typeNameList[typeNameList.Length - 1])
			{
				case nameof(Points):
					shape = new Points();
					break;
				case nameof(GridPoints):
					shape = new GridPoints();
					break;
				case nameof(Polyline):
					shape = new Polyline();
					break;
				case nameof(Polygon):
					shape = new Polygon();
					break;
			}

			return shape;
		}
	}
}

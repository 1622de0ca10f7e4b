/*
 * Wraps a GeoInfoModule with the state needed to save and sync it: the name, caption, shape bounds
 * and timestamps taken from the module, plus one sync flag for storage and one for the connection.
 * Setters that change a value call SetModified, which moves DoNothing flags to Update and stamps
 * LastModifiedDateTime. While LockBehavior is true, SetModified changes nothing, and the
 * constructors and reload methods set it around their own work so that loading is not counted as
 * an edit. Update copies the shape bounds from the module. UnloadModuleAs keeps those copied
 * values and drops the module.
 */
using System.Text;
using System.IO;
using System.IO.Compression;
using System;
using System.Linq;
using Newtonsoft.Json;
using Aid.GeoInfo;
using Aid.Utility.Common;
using Aid.AgriBusNavi.Sync;

namespace Aid.AgriBusNavi
{
	public abstract class GeoInfoItem
	{
		/// <summary>
		/// The bound setters store a new value either way, but call SetModified only when the L of
		/// the difference is above this value.
		/// </summary>
		public const double UtmPointDiffThreshold = 0.001d;	//単位はメートル

		public string SessionId { get; private set; }

		//-------------------------------------------------
		// KEYの値はあくまでも Couchbase Lite ドキュメントの Key と同期させておくこと
		public int Id { get; set; } = 0;
		public string ModuleKey { get; set; } = string.Empty;

		//-------------------------------------------------
		// 同期制御
		public bool LockBehavior { get; set; }

		public BehaviorOnSyncEnum BehaviorOnSaveToStorage { get; set; }

		private string _ConnectUserName = string.Empty;
		public string ConnectUsername
		{
			get { return _ConnectUserName; }
			set
			{
				// Comparing before assigning means that setting the same name again leaves the
				// sync flags and the timestamp unchanged.
				if( _ConnectUserName != value ) SetModified();
				_ConnectUserName = value;
			}
		}

		public BehaviorOnSyncEnum BehaviorOnSyncConnect { get; set; }

		public ItemStatusEnum ItemStatus { get; set; }

		//アプリ起動テストモード
		public bool ForDemo { get; set; }

		//-------------------------------------------------
		// 本体
		public GeoInfoModule Module { get; private set; }

		// GeoInfoModule の属性値
		private string _Name = string.Empty;
		public string Name
		{
			get { return _Name; }
			set
			{
				if( _Name != value ) SetModified();
				_Name = value;
			}
		}

		private string _Caption = string.Empty;
		public string Caption
		{
			get { return _Caption; }
			set
			{
				if( _Caption != value ) SetModified();
				_Caption = value;
			}
		}

		private UtmPoint _ShapeMinUtmPoint = UtmPoint.Zero;
		public UtmPoint ShapeMinUtmPoint
		{
			get
			{
				// Prefers the module's current shape and refreshes the cached value. After
				// UnloadModuleAs sets Module to null, the cached bound is returned, so the JSON
				// form still works.
				UtmPoint utm = _ShapeMinUtmPoint;
				if( this.Module != null && this.Module.Shape != null ) {
					utm = this.Module.Shape.MinUtmPoint;
					_ShapeMinUtmPoint = utm;
				}
				return utm;
			}
			private set
			{
				// For example, if the L of the difference is 0.0005, nothing is marked modified,
				// but the new value is still stored.
				if( UtmPointDiffThreshold < ( _ShapeMinUtmPoint - value ).L ) SetModified();
				_ShapeMinUtmPoint = value;
			}
		}

		private UtmPoint _ShapeMaxUtmPoint = UtmPoint.Zero;
		public UtmPoint ShapeMaxUtmPoint
		{
			get
			{
				UtmPoint utm = _ShapeMaxUtmPoint;
				if( Module != null  && this.Module.Shape != null) {
					utm = this.Module.Shape.MaxUtmPoint;
					_ShapeMaxUtmPoint = utm;
				}
				return utm;
			}
			private set
			{
				if( UtmPointDiffThreshold < (_ShapeMaxUtmPoint - value).L ) SetModified();
				_ShapeMaxUtmPoint = value;
			}
		}

		public string ShapeMinUtmPointJson
		{
			get
			{
				return JsonConvert.SerializeObject( this.ShapeMinUtmPoint );
			}
			set
			{
				// Unparseable JSON is swallowed and the previous bound is kept. A parsed value
				// goes through the private setter and may mark the item modified.
				try {
					this.ShapeMinUtmPoint = JsonConvert.DeserializeObject<UtmPoint>( value );
				}
				catch( Exception ) { }
			}
		}

		public string ShapeMaxUtmPointJson
		{
			get
			{
				return JsonConvert.SerializeObject( this.ShapeMaxUtmPoint );
			}
			set
			{
				try {
					this.ShapeMaxUtmPoint = JsonConvert.DeserializeObject<UtmPoint>( value );
				}
				catch( Exception ) { }
			}
		}

		// GeoInfoModule の属性値

		public DateTime CreatedDateTime { get; set; } = DateTimeProxy.Now;
		public DateTime LastModifiedDateTime { get; set; } = DateTimeProxy.Now;

		// MetaDataなどの更新日時
		public DateTime MetaDataUpdatedAt { get; set; } = DateTimeProxy.Now;

		public GeoInfoItem()
		{
			this.LockBehavior = true;
		}
		/// <summary>
		/// A new item defaults to Add for both storage and connection sync.
		/// </summary>
		public GeoInfoItem( GeoInfoModule mod, bool forDemo ) : this( mod, string.Empty, string.Empty, BehaviorOnSyncEnum.Add, BehaviorOnSyncEnum.Add, forDemo, null )
		{
		}
		public GeoInfoItem(
			GeoInfoModule mod,
			string connectUserName,
			string sessionId,
			BehaviorOnSyncEnum behaviorOnSaveToStorage,
			BehaviorOnSyncEnum behaviorOnSyncConnect,
			bool forDemo,
			string documentId = null )
		{
			this.LockBehavior = true;

			// A non-empty documentId replaces the module's own key, and ModuleKey always mirrors
			// the resulting key.
			this.Module = mod ?? throw new ArgumentNullException();
			this.Module.Key = string.IsNullOrEmpty( documentId ) ? this.Module.Key : documentId;
			this.ModuleKey = this.Module.Key;

			// 同期関係
			this._ConnectUserName = connectUserName;
			this.SessionId = sessionId;

			//common param
			this.CreatedDateTime = this.Module.CreatedDateTime;
			this.LastModifiedDateTime = this.Module.LastModifiedDateTime;
			this.MetaDataUpdatedAt = this.LastModifiedDateTime;

			this._Name = this.Module.Name;
			this._Caption = this.Module.Caption;
			
			// Update runs while LockBehavior is still true, so a module that reports IsModified
			// does not promote the flags here. Only assignments made after the lock is released
			// count as edits.
			this.Update();
			this.ItemStatus = ItemStatusEnum.Loaded;

			this.BehaviorOnSaveToStorage = behaviorOnSaveToStorage;
			this.BehaviorOnSyncConnect = behaviorOnSyncConnect;

			this.ForDemo = forDemo;

			this.LockBehavior = false;

		}

		public void SetModuleForReload( GeoInfoModule gimod, BehaviorOnSyncEnum behaviorOnSaveToStorage )
		{
			if( gimod == null ) throw new ArgumentNullException();
			// The reloaded module must have the same key, unless this item has no key yet.
			if( !String.IsNullOrEmpty( this.ModuleKey ) && this.ModuleKey != gimod.Key ) throw new ArgumentException();
			
			this.LockBehavior = true;
			
			this.Module = gimod;
			this.Update();

			this.ItemStatus = ItemStatusEnum.Loaded;
			this.BehaviorOnSaveToStorage = behaviorOnSaveToStorage;

			this.LockBehavior = false;
		}

		// SyncModule でデータロード時に ConnectManager の用途でのみ使われるため、
		// BehaviorOnSaveToStorage を上書きしない
		public void SetModuleToSyncUnloadItem( GeoInfoModule gimod )
		{
			// This follows the same key rule and locking as SetModuleForReload, but it leaves
			// ItemStatus and both sync flags as they were.
			if( gimod == null ) throw new ArgumentNullException();
			if( !String.IsNullOrEmpty( this.ModuleKey ) && this.ModuleKey != gimod.Key ) throw new ArgumentException();
			
			this.LockBehavior = true;
			
			this.Module = gimod;
			this.Update();

			this.LockBehavior = false;
		}

		public void UnloadModuleAs( ItemStatusEnum status )
		{
			if( this.Module == null ) throw new InvalidOperationException();

			// Unlike the reload paths, Update runs unlocked here, so a modified module still
			// promotes the flags before the module is dropped.
			this.Update();

			this.ItemStatus = status;
			this.BehaviorOnSaveToStorage = BehaviorOnSyncEnum.Update;
			this.Module = null;
		}


		public void SetModified()
		{
			// While locked, even the timestamp is left alone.
			if( LockBehavior ) return;
			// Only DoNothing is promoted to Update. Add stays Add, so an item that was never saved
			// is still inserted, and Delete is never undone by an edit.
			switch( BehaviorOnSaveToStorage ) {
				case BehaviorOnSyncEnum.DoNothing:
					this.BehaviorOnSaveToStorage = BehaviorOnSyncEnum.Update;
					break;
				case BehaviorOnSyncEnum.Add:
					// Update()されないための措置
					break;
				case BehaviorOnSyncEnum.Update:
					// Update()されないための措置
					break;
				case BehaviorOnSyncEnum.Delete:
					// 更新しない
					break;
			}
			switch( this.BehaviorOnSyncConnect ) {
				case BehaviorOnSyncEnum.DoNothing:
					this.BehaviorOnSyncConnect = BehaviorOnSyncEnum.Update;
					break;
				case BehaviorOnSyncEnum.Add:
					// Update()されないための措置
					break;
				case BehaviorOnSyncEnum.Update:
					// Update()されないための措置
					break;
				case BehaviorOnSyncEnum.Delete:
					// 更新しない
					break;
			}
			this.LastModifiedDateTime = DateTimeProxy.Now;
		}

		public void OverWriteExceptIdWith( GeoInfoItem item )
		{
			// Copies raw backing fields, which bypasses SetModified, and shares the same Module
			// reference. Id and SessionId are not copied.
			if( item == null ) throw new ArgumentNullException();
			
			this.Module = item.Module;
			this.ModuleKey = item.ModuleKey;

			this.LockBehavior = item.LockBehavior;

			// 同期関係
			this._ConnectUserName = item._ConnectUserName;

			this._Name = item._Name;
			this._Caption = item._Caption;

			this._ShapeMinUtmPoint = item._ShapeMinUtmPoint;
			this._ShapeMaxUtmPoint = item._ShapeMaxUtmPoint;

			this.ItemStatus = item.ItemStatus;
			this.BehaviorOnSaveToStorage = item.BehaviorOnSaveToStorage;
			this.BehaviorOnSyncConnect = item.BehaviorOnSyncConnect;

			this.ForDemo = item.ForDemo;

			this.CreatedDateTime = item.CreatedDateTime;
			this.LastModifiedDateTime = item.LastModifiedDateTime;
			this.MetaDataUpdatedAt = item.MetaDataUpdatedAt;
		}

		public string Base64EncodedGZipTSV()
		{
			string tsv;
			// Returns null when no module is loaded, for example after UnloadModuleAs.
			if(this.Module != null ) tsv = this.Module.ToString();
			else return null;
			byte[] buffer = System.Text.Encoding.UTF8.GetBytes( tsv );
			using( var ms = new MemoryStream() ) {
				//圧縮
				using( var gz = new GZipStream( ms, CompressionMode.Compress ) ) {
					//メモリストリームに圧縮後のデータを格納する
					gz.Write( buffer, 0, buffer.Length );
				}
				// ToArray is called only after the GZipStream is disposed, so the compressed data
				// has been completely written to the memory stream.
				return Convert.ToBase64String( ms.ToArray() );
			}
		}

		// Module の情報で Item を更新
		public virtual void Update()
		{
			if( this.Module != null ) {
				// The bounds go straight into the backing fields, so a change in the bounds alone
				// never marks the item modified here. Only the module's IsModified flag does.
				this._ShapeMinUtmPoint = this.Module.Shape.MinUtmPoint;
				this._ShapeMaxUtmPoint = this.Module.Shape.MaxUtmPoint;
				if( this.Module.IsModified ) this.SetModified();
			}
		}
	}
}

/*
 * Loads asset bundles from local files one request at a time and shares each loaded bundle by
 * reference count. GetAssetBundle queues a request and starts a single worker coroutine only when
 * the queue was empty. The worker serves the head of the queue: it reuses a bundle already held
 * under the same name or loads it with WWW, then runs the callback and dequeues. Each caller also
 * gets its own wait coroutine that ends when its request is done. Unload lowers a bundle's count
 * and unloads it at zero, while UnloadAll drops every bundle at once. Awake creates the queue and
 * list, so it must run before any request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Beldarel;

public class AssetBundleManager : SingletonMonoBehaviour<AssetBundleManager>
{
	class LoadReq
	{
		public LoadReq() { }

		public string fname { get; set; }
		public Action<AssetBundle> callback { get; set; }
		public bool isDone { get; set; }
		public YieldInstruction wait { get; set; }
	}

	class AssetBundleRef
	{
		public AssetBundleRef()
		{
			assetBundle = null;
			name = string.Empty;
			// Starts at 1 because the load that creates the entry is its first reference.
			cnt = 1;
		}

		public AssetBundle assetBundle { get; set; }
		public string name { get; set; }
		int cnt { get; set; }

		public void AddRef() { ++cnt; }
		/// <summary>
		/// Returns false once the count reaches zero. For example, two requests for one name give a
		/// count of 2: the first Unload leaves 1 and returns true, and the second leaves 0 and
		/// returns false, which triggers the real unload.
		/// </summary>
		public bool DecRef() { return (--cnt) > 0; }
	}

	Queue<LoadReq> m_ReqList;
	Coroutine m_ReqC;
	List<AssetBundleRef> m_Bundles;

	void Awake()
	{
		base.Awake();

		DralaVanFile.InitBasePath();
		m_ReqList = new Queue<LoadReq>();
		m_ReqC = null;
		m_Bundles = new List<AssetBundleRef>();
	}

	public static YieldInstruction GetAssetBundle( string fname, Action<AssetBundle> callback )
	{
		var instance = Instance;
		var req = new LoadReq();
		req.fname = fname;
		req.callback = callback;
		req.isDone = false;
		// The wait coroutine polls isDone every frame, so the returned instruction finishes on the
		// frame after the worker marks the request done.
		req.wait = instance.StartCoroutine( instance.reqWait( req ) );

		instance.m_ReqList.Enqueue( req );
		// A count of 1 means the queue was empty and no worker is running. Because the worker
		// dequeues only after finishing a request, requests added during a load see a larger count
		// and do not start a second worker.
		if( instance.m_ReqList.Count == 1 ) {
			instance.m_ReqC = instance.StartCoroutine( instance.GetAssetBundleCoroutine() );
		}

		return req.wait;
	}

	IEnumerator GetAssetBundleCoroutine()
	{
		while( true ) {
			if( m_ReqList.Count == 0 ) {
				m_ReqC = null;
				yield break;
			}

			// Peek rather than Dequeue keeps the request counted while loading, which stops
			// GetAssetBundle from starting another worker.
			var req = m_ReqList.Peek();
			var abRef = m_Bundles.FirstOrDefault( ab => ab.name == req.fname );

			if( abRef != null ) {
				// すでに参照済み
				abRef.AddRef();

			} else {
				var fpath = GetAssetPath( req.fname );

				using( var www = new WWW( fpath ) ) {
					yield return www;

					// On error abRef stays null, so nothing is cached and the callback receives
					// null.
					if( www.error != null ) {
						//失敗！
						AppDebug.LogError( "Error: " + www.error + "\nAssetBundle: " + www.url );

					} else {
						//成功！
						abRef = new AssetBundleRef();
						abRef.assetBundle = www.assetBundle;
						abRef.name = req.fname;

						m_Bundles.Add( abRef );
					}
				}
			}

			if( req.callback != null ) {
				req.callback( (abRef == null) ? null : abRef.assetBundle );
			}
			req.isDone = true;
			m_ReqList.Dequeue();
		}
	}

	IEnumerator reqWait( LoadReq req )
	{
		while( !req.isDone ) { yield return null; }
	}

	public static void Unload( AssetBundle bundle, bool allObjects )
	{
		if( isInstance != false ) {
			Instance.UnloadFunc( bundle, allObjects );
		}
	}

	void UnloadFunc( AssetBundle bundle, bool allObjects )
	{
		var abRef = m_Bundles.FirstOrDefault( ab => ab.assetBundle == bundle );
		if( abRef != null ) {
			if( abRef.DecRef() == false ) {
				abRef.assetBundle.Unload( allObjects );
				abRef.assetBundle = null;
				m_Bundles.Remove( abRef );
			}
		}
	}

	public static void UnloadAll( bool allObjects )
	{
		if( isInstance != false ) {
			Instance.UnloadAllFunc( allObjects );
		}
	}

	void UnloadAllFunc( bool allObjects )
	{
		foreach( var ab in m_Bundles ) {
			ab.assetBundle.Unload( allObjects );
			ab.assetBundle = null;
		}
		m_Bundles.Clear();
	}

	public static string GetAssetPath( string fname, bool async = true )
	{
		return	( ( async ) ? "file:///" : string.Empty ) +
				DralaVanFile.GetBasePath() + "Assets/" + fname;
	}
}

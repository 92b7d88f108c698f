/*
 * Keeps two shared caches: post records (MimiData) built from server or local-database
 * dictionaries, and marker textures keyed by post ID and local UID. It also routes add, update and
 * delete requests to per-type MimiContainer components that show MimiItem objects. The lists are
 * static and reached through the _Mimi singleton set in Awake. TranMimiContainer must register a
 * container for a MimiType before items of that type are created, checked or deleted. Content XML
 * and marker images come from local files first and otherwise from the network, through coroutines
 * wrapped in Task. Results reach callbacks as 1 for success or 0 for failure, and an ID of "-1"
 * marks a post the server has not yet numbered.
 */
using System.Diagnostics;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.IO;
using System.Xml;
using System;
using BestHTTP;

/// MimiData,MimiMarker管理类
public class Mimi : MonoBehaviour
{
	/// <summary>
	/// Size suffixes appended to marker URLs in LoadMarker, one per MarkerType: Marker uses this
	/// one, Preview the next and Thumbnail the last.
	/// </summary>
	public const string MarkerZoomStr = "?imageView2/2/w/512";
	public const string MarkerPreviewZoomStr = "?imageView2/2/w/376";
	/// <summary>
	/// Appended after MarkerPreviewZoomStr for Preview markers whose post type string does not
	/// contain "LBS".
	/// </summary>
	public const string WatermarkStr = "|watermark/1/image/aHR0cDovL21pbWlvdGhlci5hcm1pbWkuY29tL3RlbGxtZVdhdGVyTU0ucG5n/dissolve/100/gravity/Center/dx/0/ws/0.5";
	public const string MarkerThumbnailZoomStr = "?imageView2/2/w/96";
	
	/// <summary>
	/// Shared by every instance; ClearMimi empties it, and indexes returned by AddData point into
	/// it.
	/// </summary>
	public static List<MimiData> _MimiData = new List<MimiData>();//所有米米数据
	/// <summary>
	/// One entry per (ID, UID) pair, each holding separate texture lists for Marker, Preview and
	/// Thumbnail; ClearMimi does not empty this cache.
	/// </summary>
	public static List<MimiMarker> _MimiMarker = new List<MimiMarker>();//所有米米TexTure
	/// <summary>
	/// UIDs of uploads in progress; ExistReleaseFailMimi counts an unnumbered item as failed only
	/// when its UID is absent here.
	/// </summary>
	public static List<string> _UploadMimi = new List<string>();//正在上传的米米唯一ID
	/// <summary>
	/// One container per MimiType, looked up with Find by type; OnDisable sets it to null, after
	/// which the first two OnRefreshMimi overloads return early.
	/// </summary>
	public List<MimiContainer> _MimiContainer = new List<MimiContainer>();//显示米米的所有分享目标分配
	/// <summary>
	/// Set in Awake; many methods reach the containers through this reference rather than through
	/// this.
	/// </summary>
	public static Mimi _Mimi;
	/// <summary>
	/// One document reused by every XML load, so each load replaces the content behind node lists
	/// handed out earlier; with XmlResolver null, external resources referenced by the XML are not
	/// resolved.
	/// </summary>
	XmlDocument xmlDoc = new XmlDocument { XmlResolver = null };
	
	void Awake()
	{
		_Mimi = this;
	}
	
	/// <summary>
	/// Leaves the marker texture cache and the loaded XML untouched.
	/// </summary>
	public void ClearMimi()
	{
		_MimiData.Clear();
		_UploadMimi.Clear();
		_MimiContainer.Clear();
	}
	
	void OnDisable()
	{
		_MimiContainer = null;
	}
	
	//自适应Header高度
	private void SetTexureStretch(UITexture uitex)
	{
		Vector2 maxSize = new Vector2(uitex.width, uitex.height);
		uitex.height = (int)((float)uitex.mainTexture.height / (float)uitex.mainTexture.width * (float)uitex.width);
		
		if (uitex.height > maxSize.y)
		{
			uitex.height = (int)maxSize.y;
			uitex.width = (int)((float)uitex.mainTexture.width / (float)uitex.mainTexture.height * (float)uitex.height);
		}
	}
	
	//设置Mimi数据(返回此添加数据的List中的索引)
	public int AddData(string id/*米米唯一码*/, string uid/*本地唯一码*/, Dictionary<string, object> mimiDict/*米米源数据*/, bool fromDB=false)
	{
		//服务器获取：
		int mimiindex = _MimiData.FindIndex((MimiData o) => { return o.ID == id && o.UID == uid; });
		
		if(mimiindex == -1)
		{
			List<RemindUserData> remindUserList = new List<RemindUserData>();
			List<RemindUserData> oldRemindUserList = new List<RemindUserData>();
			bool isliked = false;
			try
			{
				// A missing or non-numeric isLike gives false; "1" gives true.
				isliked = int.Parse(mimiDict["isLike"].ToString()) > 0 ? true : false;
			}
			catch
			{
				isliked = false;
			}
			// Counts stay strings; each missing key falls back to "0" on its own.
			string comments = "0";
			string loveNum = "0";
			string forwardNum = "0";
			try
			{
				comments = mimiDict["comments"].ToString();
			}
			catch
			{
				comments = "0";
			}
			try
			{
				loveNum = mimiDict["likes"].ToString();
			}
			catch
			{
				loveNum = "0";
			}
			try
			{
				forwardNum = mimiDict["forwardNum"].ToString();
			}
			catch
			{
				forwardNum = "0";
			}
			
			// Defaults to the post's own id; forwards replace it with dynamicId, or with an empty
			// string if that key is missing.
			string originalID = id;
			string forwordTitle = string.Empty;
			RemindUserData authorUser = null;
			// remindUser, type, address, longitude, latitude, userId, title, content, discernImg
			// and createtime are read without a guard, so mimiDict must contain them.
			List<object> remindUserlist = fromDB ? Json.Deserialize(mimiDict["remindUser"].ToString()) as List<object> : (mimiDict["remindUser"]) as List<object>;
			remindUserList = Globe.GetUserFromJsonList(remindUserlist);
			remindUserlist = null;
			bool originalIsExist = true;
			// Forwards are recognised by the substring "Forward" anywhere in the type string.
			if(mimiDict["type"].ToString().Contains("Forward"))
			{
				List<object> oldremindUserlist = fromDB ? Json.Deserialize(mimiDict["oldRemindUser"].ToString()) as List<object> : (mimiDict["oldRemindUser"]) as List<object>;
				oldRemindUserList = Globe.GetUserFromJsonList(oldremindUserlist);
				try
				{
					forwordTitle = fromDB ? string.IsNullOrEmpty(mimiDict["forwordTitle"].ToString()) ? string.Empty : Globe.strUnEncode(mimiDict["forwordTitle"].ToString()) : mimiDict["forwordTitle"].ToString();
				}
				catch
				{
					forwordTitle = string.Empty;
				}
				//读取原微米作者是怎样的
				try
				{
					List<object> author = fromDB ? Json.Deserialize(mimiDict["authorUser"].ToString()) as List<object> : (mimiDict["authorUser"]) as List<object>;
					// The first user parsed from authorUser becomes the original author; an empty
					// list or any parse failure leaves it null.
					authorUser = Globe.GetUserFromJsonList(author)[0];
				}
				catch
				{
					authorUser = null;
				}
				try
				{
					originalID = mimiDict["dynamicId"].ToString();
				}
				catch
				{
					originalID = string.Empty;
				}
				try
				{
					// A missing or unparsable isExist is taken as true, so the original is assumed
					// to still exist.
					originalIsExist = int.Parse(mimiDict["isExist"].ToString()) > 0 ? true : false;
				}
				catch
				{
					originalIsExist = true;
				}
			}
			DateTime createTime = DateTime.Now;
			try
			{
				// Server posts (id not "-1") carry a date string, local posts a stamp converted by
				// MMUtils; if the first attempt throws, stamp conversion is tried, and a second
				// failure propagates out of AddData.
				createTime = id != "-1" ? DateTime.Parse(mimiDict["createtime"].ToString()) : MMUtils._MTime.Convert_StampToDate(mimiDict["createtime"].ToString());
			}
			catch
			{
				createTime = MMUtils._MTime.Convert_StampToDate(mimiDict["createtime"].ToString());
			}

			AddressData mimiadress = new AddressData{Details = fromDB ? Globe.strUnEncode(mimiDict["address"].ToString()) : mimiDict["address"].ToString(),
				Longitude = mimiDict["longitude"].ToString(),
				Latitude = mimiDict["latitude"].ToString()
			};

			_MimiData.Add(new MimiData
			                             (
				id,//MMID
				originalID,//微米原始ID
				uid,//本地UID
				mimiDict["userId"].ToString(),//userID
				authorUser,//原始作者
				mimiDict["type"].ToString(),//mimiType
				createTime,//创建时间
				fromDB ? string.IsNullOrEmpty(mimiDict["title"].ToString()) ? string.Empty : Globe.strUnEncode(mimiDict["title"].ToString()) : mimiDict["title"].ToString(),//标题
				forwordTitle,//转发微米标题
				mimiDict["content"].ToString(),//content
				mimiDict["discernImg"].ToString().Split(','),//增强现实图片地址
				isliked,//isLiked
				comments,//评论数
				loveNum,//点赞数
				forwardNum,//转发数
				originalIsExist,//原微米是否存在
				remindUserList,//remindUserlist@谁
				oldRemindUserList,//原微米remidUserlist转发微米应该显示@的列表
				mimiadress //地址
				)
			);
			// Add appends at the end, so the new entry's index is Count - 1.
			mimiindex = _MimiData.Count - 1;
			//本地缓存微米
			if (!fromDB)
			{
				// Only dictionaries that did not come from the database are written back, so
				// reloading from the database does not store them again.
				DBHelper.Instance.SetMimiData(mimiDict);
			}
		}
		else//已经获取过,则刷新时间
		{
			// For an already known post only the time changes; counts, like state and text keep
			// their earlier values.
			DateTime createTime = DateTime.Now;
			try
			{
				createTime = DateTime.Parse(mimiDict["createtime"].ToString());
			}
			catch
			{
				createTime = MMUtils._MTime.Convert_StampToDate(mimiDict["createtime"].ToString());
			}
			_MimiData[mimiindex].CreateTime = createTime;
		}
		return mimiindex;
	}
	public MimiData GetData(string id)
	{
		if(id == "-1")
		{
			return null;
		}
		return _MimiData.Find((MimiData o) => { return o.ID == id ;});
	}
	/// <summary>
	/// Overwrites the entry at mimiIndex with data from newDict, keyed by "ID" rather than by a
	/// separate id. The UID becomes "-1", the author null, the forward title empty and both remind
	/// lists empty. Title and address are always decoded with strUnEncode. The counts and
	/// createtime are read without fallbacks, so these keys must be present and createtime must
	/// parse as a date.
	/// </summary>
	public void UpdateData(int  mimiIndex, Dictionary<string, object> newDict)
	{
		bool isliked = false;
		try
		{
			isliked = int.Parse(newDict["isLike"].ToString()) > 0 ? true : false;
		}
		catch
		{
			isliked = false;
		}
		bool originalIsExist = true;
		try
		{
			originalIsExist = int.Parse(newDict["isExist"].ToString()) > 0 ? true : false;
		}
		catch
		{
			originalIsExist = true;
		}
		AddressData mimiadress = new AddressData{Details = Globe.strUnEncode(newDict["address"].ToString()),
			Longitude = newDict["longitude"].ToString(),
			Latitude = newDict["latitude"].ToString()
		};
		_MimiData[mimiIndex] = new MimiData
			(
				newDict["ID"].ToString(),//MMID
				newDict["ID"].ToString(),//微米原始ID
				"-1",//本地UID
				newDict["userId"].ToString(),//userID
				null,//原始作者
				newDict["type"].ToString(),//mimiType
				DateTime.Parse(newDict["createtime"].ToString()),//创建时间
				string.IsNullOrEmpty(newDict["title"].ToString()) ? string.Empty : Globe.strUnEncode(newDict["title"].ToString()),//标题
				string.Empty,//转发微米标题
				newDict["content"].ToString(),//content
				newDict["discernImg"].ToString().Split(','),//增强现实图片地址
				isliked,//isLiked
				newDict["comments"].ToString(),//评论数
				newDict["likes"].ToString(),//点赞数
				newDict["forwardNum"].ToString(),//转发数
				originalIsExist,//原微米是否存在
				new List<RemindUserData>(),//remindUserlist@谁
				new List<RemindUserData>(),//原微米remidUserlist转发微米应该显示@的列表
				mimiadress //地址
			);
}

	#region Mimi控件化数据获取=====================================================================
	/// <summary>
	/// Creats the mimi to object.
	/// </summary>
	/// <returns>The mimi to object.</returns>
	public MimiItem CreatMimiToObj(CMimiParameter cparm, out int contentheight)
	{
		// cparm.mimiIndex must point into _MimiData, and a container for cparm.mimiType must
		// already be registered through TranMimiContainer.
		MimiData mimiData = _MimiData[cparm.mimiIndex];
		//生成Mimi基本子物件(只是创建ui组件层级)
		GameObject mimiItem = Instantiate(Resources.Load("Prefabs/MimiItem")) as GameObject;
		mimiItem.name = mimiData.ID;
		MimiItem mimiItemComponent = mimiItem.GetComponent<MimiItem>();
		mimiItemComponent.MMTransform.parent = _MimiContainer.Find((MimiContainer o)=>{return o.MimiType == cparm.mimiType ;}).Container.transform;
		// Setting Transform.parent keeps the world transform, so local scale and position are
		// reset to sit the item at the container's origin.
		mimiItemComponent.MMTransform.localScale = Vector3.one;
		mimiItemComponent.MMTransform.localPosition = Vector3.zero;
		// SetContent fills the item from the data index and returns its height, which is passed
		// out through contentheight.
		contentheight = mimiItemComponent.SetContent(cparm.mimiIndex,cparm.mimiType);
		// Handlers are added with +=, so calling this on the same item again would register them
		// twice.
		mimiItemComponent.DeleteHandle += cparm.deleteHandle;
		mimiItemComponent.ReviewHandle += cparm.reviewHandle;
		mimiItemComponent.PraiseHandle += cparm.praiseHandle;
		mimiItemComponent.FowardHandle += cparm.forwardHandle;
		mimiItemComponent.ReFreshPosHandle += cparm.ReFreshPosHandle;
		// Placement inside the container follows cparm.mimiItemIndex, not the order of _MimiData.
		_MimiContainer.Find((MimiContainer o)=>{return o.MimiType == cparm.mimiType ;}).Insert(cparm.mimiItemIndex,mimiItemComponent);
		return mimiItemComponent;
	}
	
	//是否存在发送失败的微米
	public bool ExistReleaseFailMimi(MimiType type)
	{
		// Counts an item as failed when it has no server ID ("-1") and its UID is not among the
		// uploads still in progress.
		return _MimiContainer.Find((MimiContainer o)=>{return o.MimiType == type ;}).MimiItem.Exists(o=>o._MimiID == "-1" && !_UploadMimi.Exists(e=>e == o._thisData.UID ));
	}
	
	//是否存在这条微米
	public bool ExistThisMimi(MimiType type,string id,string uid)
	{
		// Matches on both ID and UID because every unnumbered local item shares the ID "-1".
		return _MimiContainer.Find((MimiContainer o)=>{return o.MimiType == type;}).MimiItem.Exists(o=>o._MimiID == id && o._thisData.UID == uid);
	}
	#endregion=====================================================================================
				//用于第一次获取Mimi列表显示的分享目标归属类
	public void TranMimiContainer(MimiType type,GameObject container)
	{
		// Creates a new container component when the type is unknown or its stored Container
		// object is gone (Unity treats destroyed objects as null); otherwise rebinds the existing
		// entry to the given GameObject.
		int index = _MimiContainer.FindIndex((MimiContainer o) => { return o.MimiType == type;});
		if(index == -1 || _MimiContainer[index].Container == null)//创建(第一次获取)
		{
			MimiContainer mimiContainer = container.AddComponent<MimiContainer>();
			mimiContainer.Init(type,container);
			_MimiContainer.Add(mimiContainer);
		}
		else//传递游戏物体
		{
			_MimiContainer[index].Init(type,container);
		}
	}
	
	public void DeleteItemFromAllContainer(MimiItem deleteItem)
	{
		int freashpos = deleteItem.MMUT.height + 20;//刷新的位置(+20)
		int containerCount = _Mimi._MimiContainer.Count;
		//检查转发
		if(!MMTypeSupervise.IsForward(deleteItem._thisData.Type) && deleteItem._thisData.ID == deleteItem._thisData.OriginalID)//删除原始微米
		{
			int forwardCount = 0;
			for (int i = 0; i < containerCount; i++)
			{
				List<MimiItem> refreashItemList = _Mimi._MimiContainer[i].MimiItem.FindAll( (MimiItem o) => { return MMTypeSupervise.IsForward(o._thisData.Type) && o._thisData.OriginalID == deleteItem._MimiID;});
				forwardCount = refreashItemList.Count;
				for (int j = 0; j < forwardCount; j++)
				{
					// The forward's data is looked up by ID alone in _MimiData and is assumed to
					// be there.
					MimiData forwardData = _MimiData.Find(o=>o.ID==refreashItemList[j]._MimiID);
					forwardData.OriginalIsExist = false;
					_Mimi._MimiContainer[i].AddUpdate(forwardData);
				}
			}
			

		}
		for(int i = 0 ; i < containerCount;i++)
		{
			// Each container holding a match on both ID and UID queues that item for deletion;
			// containers without it are skipped.
			int deleteContainerIndex = _Mimi._MimiContainer[i].MimiItem.FindIndex((MimiItem o) => { return o._MimiID == deleteItem._MimiID && o._thisData.UID == deleteItem._thisData.UID; });
			if(deleteContainerIndex == -1)
				continue;
			//删除消息
			_Mimi._MimiContainer[i].AddDelete(_Mimi._MimiContainer[i].MimiItem[deleteContainerIndex]);
		}
	}
	//从指定Container中删除微米
	public void DeleteItemFromContainer(MimiItem deleteItem)
	{
		
		// Only the container of the item's own type receives the delete request.
		_Mimi._MimiContainer.Find((MimiContainer o) => { return o.MimiType == deleteItem._mimiType;}).AddDelete(deleteItem);
	}
	
	public void DeleteItemFromContainer(MimiType mtype, string mid)
	{
		int index = _Mimi._MimiContainer.FindIndex((MimiContainer o) => { return o.MimiType == mtype;});
		_Mimi._MimiContainer[index].AddDelete(_Mimi._MimiContainer[index].MimiItem.Find((MimiItem o) => { return o._MimiID == mid; }));
	}
	/// <summary>
	/// Searches only the MiMi-type container, matching by local UID, which identifies items that
	/// have no server ID yet.
	/// </summary>
	public void DeleteItemFromContainer(string uid)
	{
		int index = _Mimi._MimiContainer.FindIndex((MimiContainer o) => { return o.MimiType == MimiType.MiMi;});
		MimiItem item = _Mimi._MimiContainer[index].MimiItem.Find((MimiItem o) => { return o._thisData.UID == uid; });

		_Mimi._MimiContainer[index].AddDelete(item);
	}
	
	//清除全部分享目标中的微米
	public void ClearItemFromContainer(MimiType mimiType)
	{
		// Calls Clear(false), while DeleteItemFromContainer(MimiType) below calls Clear(true) on
		// the same container.
		_MimiContainer.Find((MimiContainer o) => { return o.MimiType == mimiType;}).Clear(false);
	}
	
	public void DeleteItemFromContainer(MimiType mimiType)
	{
		_MimiContainer.Find((MimiContainer o) => { return o.MimiType == mimiType;}).Clear(true);
	}
	
	/// <summary>
	/// The post's ID must already be in _MimiData, because index -1 would throw. The stored record
	/// is replaced, and each container gets the update to apply to any items it shows.
	/// </summary>
	public void OnRefreshMimi(MimiData reFreshData)
	{
		//存储数据
		int index = _MimiData.FindIndex((MimiData o)=>{return o.ID == reFreshData.ID ;});
		_MimiData[index] = reFreshData;
		if(_MimiContainer == null)
			return;
		int containerCount = _Mimi._MimiContainer.Count;
		for(int i = 0 ; i < containerCount;i++)
		{
			//刷新消息
			_Mimi._MimiContainer[i].AddUpdate(reFreshData);
		}
	}
	/// <summary>
	/// Same as above but replaces by a known index instead of searching by ID.
	/// </summary>
	public void OnRefreshMimi(MimiData reFreshData , int mimiIndex)
	{
		_MimiData[mimiIndex] = reFreshData;
		if(_MimiContainer == null)
			return;
		for(int i = 0 ; i < _Mimi._MimiContainer.Count;i++)
		{
			_Mimi._MimiContainer[i].AddUpdate(reFreshData);
		}
	}
	/// <summary>
	/// Unlike the two overloads above, this one does not check _MimiContainer for null before
	/// broadcasting.
	/// </summary>
	public void OnRefreshMimi(string userid ,MimiData reFreshData , int mimiIndex)
	{
		_MimiData[mimiIndex] = reFreshData;
		for(int i = 0 ; i < _Mimi._MimiContainer.Count;i++)
		{
			_Mimi._MimiContainer[i].AddUpdate(reFreshData);
		}
	}
			
	#region Xml内容获取
	/// <summary>
	/// Resolves post content XML. An unnumbered post reads LocalUploadResPath + "Content/" + uid +
	/// "Upload.xml", so uid "abc" gives ".../Content/abcUpload.xml". A numbered post reads
	/// LocalDynamicContentPath + id + ".mimi", or downloads it from the stored Content URL when the
	/// file is absent. The callback gets 1 and every &lt;dynamic&gt; element, or 0 and null.
	/// </summary>
	public void GetXmlContent(string id,string uid, int mimiDataIndex , Action<int,XmlNodeList> callback)
	{
		StringBuilder pathBuilder = new StringBuilder();
		if(id == "-1")//服务器未获取ID(说明为本地微米)
		{
			pathBuilder.Append(MMUtils._MPath.LocalUploadResPath);
			pathBuilder.Append("Content/");
			pathBuilder.Append(uid);
			pathBuilder.Append("Upload.xml");
			if(File.Exists(pathBuilder.ToString()))
			{
				string xml = File.ReadAllText(pathBuilder.ToString());
				xmlDoc.LoadXml(xml);
				// "//dynamic" selects dynamic elements at any depth, not only at the root.
				XmlNodeList _NodeList = xmlDoc.SelectNodes("//dynamic");
				callback(1,_NodeList);
			}
			else
			{
				callback(0,null);
			}
		}
		else
		{
			pathBuilder.Append(MMUtils._MPath.LocalDynamicContentPath);
			pathBuilder.Append(id);
			pathBuilder.Append(".mimi");
			if(File.Exists(pathBuilder.ToString()))
			{
				string xml = File.ReadAllText(pathBuilder.ToString());
				xmlDoc.LoadXml(xml);
				XmlNodeList _NodeList = xmlDoc.SelectNodes("//dynamic");
				callback(1,_NodeList);
			}
			else
			{
				// The callback fires later, once LoadXml has downloaded and saved the file under
				// the same cache name checked above.
				new Task(LoadXml(_MimiData[mimiDataIndex].Content ,MMUtils._MPath.LocalDynamicContentPath, id + ".mimi", callback), true);
			}
		}
	}
	
	/// <summary>
	/// Same lookup as the previous overload, but the download URL is passed in rather than read
	/// from _MimiData.
	/// </summary>
	public void GetXmlContent(string id ,string uid , string content/*服务器路径*/, Action<int,XmlNodeList> callback)
	{
		StringBuilder pathBuilder = new StringBuilder();
		if(id == "-1")//服务器未获取ID(说明为本地微米)
		{
			pathBuilder.Append(MMUtils._MPath.LocalUploadResPath);
			pathBuilder.Append("Content/");
			pathBuilder.Append(uid);
			pathBuilder.Append("Upload.xml");
			if(File.Exists(pathBuilder.ToString()))
			{
				string xml = File.ReadAllText(pathBuilder.ToString());
				xmlDoc.LoadXml(xml);
				XmlNodeList _NodeList = xmlDoc.SelectNodes("//dynamic");
				callback(1,_NodeList);
			}
			else
			{
				callback(0,null);
			}
		}
		else
		{
			pathBuilder.Append(MMUtils._MPath.LocalDynamicContentPath);
			pathBuilder.Append(id);
			pathBuilder.Append(".mimi");
			if(File.Exists(pathBuilder.ToString()))
			{
				string xml = File.ReadAllText(pathBuilder.ToString());
				xmlDoc.LoadXml(xml);
				XmlNodeList _NodeList = xmlDoc.SelectNodes("//dynamic");
				callback(1,_NodeList);
			}
			else
			{
				new Task(LoadXml(content, MMUtils._MPath.LocalDynamicContentPath, id + ".mimi", callback), true);
			}
		}
	}

	/// <summary>
	/// Reads only the local upload XML for uid and never falls back to the network.
	/// </summary>
	public void GetXmlContent(string uid, Action<int, XmlNodeList> callback)
	{
		StringBuilder pathBuilder = new StringBuilder();
		pathBuilder.Append(MMUtils._MPath.LocalUploadResPath);
		pathBuilder.Append("Content/");
		pathBuilder.Append(uid);
		pathBuilder.Append("Upload.xml");
		if (File.Exists(pathBuilder.ToString()))
		{
			string xml = File.ReadAllText(pathBuilder.ToString());
			xmlDoc.LoadXml(xml);
			XmlNodeList _NodeList = xmlDoc.SelectNodes("//dynamic");
			callback(1,_NodeList);
		}
		else
		{
			callback(0,null);
		}
	}
	
	//从网络下载xml
	IEnumerator LoadXml(string url,string savePath,string saveFileName,Action<int,XmlNodeList> callback)
	{
		WWW wwwXml = new WWW(url);
		yield return wwwXml;
		if(string.IsNullOrEmpty(wwwXml.error))
		{
			
			Directory.CreateDirectory(savePath);
			File.WriteAllBytes(savePath + saveFileName, wwwXml.bytes);
			string xml = File.ReadAllText(savePath + saveFileName);
			xmlDoc.LoadXml(xml);
			XmlNodeList _NodeList = xmlDoc.SelectNodes("//dynamic");
			callback(1, _NodeList);
		
		}
		else
		{
			UnityEngine.Debug.Log("下载xml失败:" + wwwXml.error);
			callback(0,null);
		}
	}
	
	/// <summary>
	/// Empties the shared document that node lists from earlier loads were taken from.
	/// </summary>
	public void ClearXml()
	{
		xmlDoc.RemoveAll();
	}
	
	#endregion
	
	#region MarkerTexture内容获取
	
	/// <summary>
	/// Returns the cache entry for this ID and UID pair, or null when none exists.
	/// </summary>
	public MimiMarker GetMimiMarker(string id , string uid)
	{
		return _MimiMarker.Find((MimiMarker o) => { return o.ID == id && o.UID == uid; });
	}
	
	/// <summary>
	/// Unnumbered posts always use the Marker list. The chosen type's cached textures are applied
	/// to uitex in order until the cache runs out. Example: 2 cached and 3 widgets sets the first
	/// two, stops with markerIndex 2 and isCached false, and loading resumes from index 2. With
	/// zero widgets isCached stays false.
	/// </summary>
	public void GetMimiMarker(string id , string uid, string[] markerUrl, UITexture[] uitex, Action<int> finishedCallBack = null, MarkerType markerType = MarkerType.Thumbnail, string type = "")
	{
		if(id == "-1")
		{
			markerType = MarkerType.Marker;
		}
		int _MimiMarkerIndex = _MimiMarker.FindIndex((MimiMarker o) => { return o.ID == id && o.UID == uid; });
		if(_MimiMarkerIndex == -1)
		{
			_MimiMarker.Add(new MimiMarker(id,uid,new List<Texture2D>(),new List<Texture2D>(),new List<Texture2D>()));
			_MimiMarkerIndex = _MimiMarker.Count - 1;
		}
		bool isCached = false;
		string postfixStr = string.Empty;
		string localPath = string.Empty;
		int markerIndex = 0;
		int count = uitex.Length;
		switch(markerType)
		{
			case MarkerType.Marker:
				localPath = MMUtils._MPath.LocalMarkerPath;
				postfixStr = MarkerZoomStr;
				markerIndex = 0;
				while(markerIndex < count)
				{
					isCached = _MimiMarker[_MimiMarkerIndex].MarkerTex.Count > markerIndex;
					if(isCached)
					{
						uitex[markerIndex].mainTexture = _MimiMarker[_MimiMarkerIndex].MarkerTex[markerIndex];
						SetTexureStretch(uitex[markerIndex]);
					}
					else
					{
						break;
					}
					markerIndex++;
				}
				// Reports success only when every requested widget was served from the cache.
				if(isCached && finishedCallBack != null)
				{
					finishedCallBack(1);
				}
			break;
			case MarkerType.Preview:
				postfixStr = type.Contains("LBS") ? MarkerPreviewZoomStr : MarkerPreviewZoomStr + WatermarkStr;
				localPath = MMUtils._MPath.LocalPreviewMarkerPath;
				markerIndex = 0;
				while(markerIndex < count)
				{
					isCached = _MimiMarker[_MimiMarkerIndex].PreviewTex.Count > markerIndex;
					if(isCached)
					{
						uitex[markerIndex].mainTexture = _MimiMarker[_MimiMarkerIndex].PreviewTex[markerIndex];
						SetTexureStretch(uitex[markerIndex]);
					}
					else
					{
						break;
					}
					markerIndex++;
				}
				if(isCached && finishedCallBack != null)
				{	
					finishedCallBack(1);
				}
			break;
			case MarkerType.Thumbnail:
				postfixStr = MarkerThumbnailZoomStr;
				localPath = MMUtils._MPath.LocalThumbnailMarkerPath;
				markerIndex = 0;
				while(markerIndex < count)
				{
					isCached = _MimiMarker[_MimiMarkerIndex].ThumbnailTex.Count > markerIndex;
					if(isCached)
					{
						uitex[markerIndex].mainTexture = _MimiMarker[_MimiMarkerIndex].ThumbnailTex[markerIndex];
						SetTexureStretch(uitex[markerIndex]);
					}
					else
					{
						break;
					}
					markerIndex++;
				}
				if(isCached && finishedCallBack != null)
				{
					finishedCallBack(1);
				}
			break;
		}
		if(isCached)
		{
			return;
		}
		// A UID other than "-1" loads the local upload image LocalUploadResPath + "Marker/" + uid
		// + ".png" into the first widget; if that file is missing, no load starts and no callback
		// is made.
		if(uid != "-1")
		{
			StringBuilder pathBuilder = new StringBuilder();
			pathBuilder.Append(MMUtils._MPath.LocalUploadResPath);
			pathBuilder.Append("Marker/");
			pathBuilder.Append(uid);
			pathBuilder.Append(".png");
			if(File.Exists(pathBuilder.ToString()))
			{
				// Builds a file URL: two slashes are prefixed on Android and iOS, three on other
				// platforms.
				if(UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
				{
					pathBuilder.Insert(0,"file://");
				}
				else
				{
					pathBuilder.Insert(0,"file:///");
				}
				
				new Task(PhotoController.Instance.LoadTexture(pathBuilder.ToString(), uitex[0], () =>
				                                                          
				                                                          {
					uitex[markerIndex].mainTexture.name = 0.ToString();
					SetTexureStretch(uitex[0]);
					if(finishedCallBack != null)
					{
						finishedCallBack(1);
					}
					switch(markerType)
					{
						case MarkerType.Marker:
							// After a Marker load, the Preview and Thumbnail fields point to the
							// same list object, so a later add to any of the three appears in all.
							_MimiMarker[_MimiMarkerIndex].MarkerTex.Add(uitex[0].mainTexture as Texture2D);
							_MimiMarker[_MimiMarkerIndex].PreviewTex = _MimiMarker[_MimiMarkerIndex].MarkerTex;
							_MimiMarker[_MimiMarkerIndex].ThumbnailTex = _MimiMarker[_MimiMarkerIndex].MarkerTex;
							break;
						case MarkerType.Preview:
							_MimiMarker[_MimiMarkerIndex].PreviewTex.Add(uitex[0].mainTexture as Texture2D);
							break;
						case MarkerType.Thumbnail:
							_MimiMarker[_MimiMarkerIndex].ThumbnailTex.Add(uitex[0].mainTexture as Texture2D);
							break;
					}
				}, () =>
				                                                          {
					if(finishedCallBack != null)
					{
						finishedCallBack(0);
					}
				}), true);
			}
		}
		else
		{
			// Remote loading starts at markerIndex, the first slot the cache could not fill, so
			// images already cached are not fetched again.
			new Task(LoadMarker(markerType,_MimiMarkerIndex, localPath, id, markerIndex, markerUrl, postfixStr, uitex, finishedCallBack), true);
		}
	}
	//未加载过增强现实接口并不会返回鉴别地址,只适用在详情页
	public void GetMimiMarker(string id, UITexture uitex, Action<int> finishedCallBack = null, MarkerType markerType = MarkerType.Thumbnail, string type = "", string markerURL = "")
	{
		int _MimiMarkerIndex = _MimiMarker.FindIndex((MimiMarker o) => { return o.ID == id && o.UID == "-1"; });
		if(_MimiMarkerIndex == -1)
		{
			_MimiMarker.Add(new MimiMarker(id,"-1",new List<Texture2D>(),new List<Texture2D>(),new List<Texture2D>()));
			_MimiMarkerIndex = _MimiMarker.Count - 1;
		}
		bool isCached = false;
		string postfixStr = string.Empty;
		string localPath = string.Empty;
		switch(markerType)
		{
			case MarkerType.Marker:
			localPath = MMUtils._MPath.LocalMarkerPath;
			postfixStr = MarkerZoomStr;
			try
			{
				isCached = _MimiMarker[_MimiMarkerIndex].MarkerTex[0];
			}
			catch
			{
				isCached = false;
			}
			if(isCached)
			{
				
				uitex.mainTexture = _MimiMarker[_MimiMarkerIndex].MarkerTex[0];
				SetTexureStretch(uitex);
				if(finishedCallBack != null)
				{
					finishedCallBack(1);
				}
				return;
			}
			break;
			case MarkerType.Preview:
			localPath = MMUtils._MPath.LocalPreviewMarkerPath;
			postfixStr = type.Contains("LBS") ? MarkerPreviewZoomStr : MarkerPreviewZoomStr + WatermarkStr;
			try
			{
				isCached = _MimiMarker[_MimiMarkerIndex].PreviewTex[0];
			}
			catch
			{
				isCached = false;
			}
			if(isCached)
			{
				
				uitex.mainTexture = _MimiMarker[_MimiMarkerIndex].PreviewTex[0];
				SetTexureStretch(uitex);
				if(finishedCallBack != null)
				{
					finishedCallBack(1);
				}
				return;
			}
			break;
			
			case MarkerType.Thumbnail:
			localPath = MMUtils._MPath.LocalThumbnailMarkerPath;
			postfixStr = MarkerThumbnailZoomStr;
			try
			{
				isCached = _MimiMarker[_MimiMarkerIndex].ThumbnailTex[0];
			}
			catch
			{
				isCached = false;
			}
			if(isCached)
			{
				uitex.mainTexture = _MimiMarker[_MimiMarkerIndex].ThumbnailTex[0];
				SetTexureStretch(uitex);
				if(finishedCallBack != null)
				{
					finishedCallBack(1);
				}
				return;
			}
			break;
		}
		// With no URL given, asks the server's queryDiscernImg endpoint for the post's image URLs.
		// An empty or "null" reply calls back 0. A failed or unfinished request shows tip 4
		// without calling back. Only the first comma-separated URL is loaded.
		if(string.IsNullOrEmpty(markerURL))//Mimi存储在数据类中的地址
		{
			//在此处获取AR地址
			HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.ServerRoot + "/queryDiscernImg"),HTTPMethods.Post, (reqt, resp) =>
			{
				bool issuccess = false;
				switch (reqt.State)
				{
						//The request finished without any problem.
					case HTTPRequestStates.Finished:
					if (resp.IsSuccess)
					{
						if(string.IsNullOrEmpty(resp.DataAsText) || resp.DataAsText == "null")
						{
							//没有AR地址
							if(finishedCallBack != null)
							{
								finishedCallBack(0);
							}
							return;
						}
						issuccess = true;
					}
					break;
						
						// The request finished with an unexpected error. The request's Exception property may contain more info about the error.
					case HTTPRequestStates.Error:
						break;
						
						// The request aborted, initiated by the user.
					case HTTPRequestStates.Aborted:
						break;
						
						// Ceonnecting to the server is timed out.
					case HTTPRequestStates.ConnectionTimedOut:
						break;
						
						// The request didn't finished in the given time.
					case HTTPRequestStates.TimedOut:
						break;
				}
				if(issuccess)
				{
					Dictionary<string, object> detailDict = Json.Deserialize( resp.DataAsText ) as Dictionary<string, object>;
					string[] marker = {detailDict["discernImg"].ToString().Split(',')[0]};
					new Task(LoadMarker(markerType,_MimiMarkerIndex, localPath, id, 0, marker, postfixStr, new UITexture[]{uitex}, finishedCallBack), true);
				}
				else
				{
					ShowSupervise._Instance.ShowTip(4);
				}
			});
			request.AddField("dynamicId", id);
			request.Send();
		}
		else//控件化存储
		{
			// A supplied URL list is also cut to its first comma-separated entry, since this
			// overload fills a single widget.
			string[] marker = {markerURL.Split(',')[0]};
			new Task(LoadMarker(markerType,_MimiMarkerIndex, localPath, id, 0, marker, postfixStr, new UITexture[]{uitex}, finishedCallBack), true);
		}

	}
	
	//发送失败的米米加载本地Marker
	public void GetUploadFailMimiMarker(string uid, UITexture uitex, Action<int> finishedCallBack)
	{
		int _MimiMarkerIndex = _MimiMarker.FindIndex((MimiMarker o) => { return o.ID == "-1" && o.UID == uid; });
		if(_MimiMarkerIndex == -1)
		{
			_MimiMarker.Add(new MimiMarker("-1",uid,new List<Texture2D>(),new List<Texture2D>(),new List<Texture2D>()));
			_MimiMarkerIndex = _MimiMarker.Count - 1;
		}
		bool isCached = false;
		try
		{
			isCached = _MimiMarker[_MimiMarkerIndex].MarkerTex[0];
		}
		catch
		{
			isCached = false;
		}
		if(isCached)
		{
			uitex.mainTexture = _MimiMarker[_MimiMarkerIndex].MarkerTex[0];
			SetTexureStretch(uitex);
			if(finishedCallBack != null)
			{
				finishedCallBack(1);
			}
			return;
		}
		else
		{
			StringBuilder pathBuilder = new StringBuilder();
			pathBuilder.Append(MMUtils._MPath.LocalUploadResPath);
			pathBuilder.Append("Marker/");
			pathBuilder.Append(uid);
			pathBuilder.Append(".png");
			if(File.Exists(pathBuilder.ToString()))
			{
				pathBuilder.Insert(0,"file:///");
				new Task(PhotoController.Instance.LoadTexture(pathBuilder.ToString(), uitex, () =>
				{
					uitex.mainTexture.name = 0.ToString();
					SetTexureStretch(uitex);
					if(finishedCallBack != null)
					{
						finishedCallBack(1);
					}
					
					_MimiMarker[_MimiMarkerIndex].MarkerTex.Add(uitex.mainTexture as Texture2D);
					_MimiMarker[_MimiMarkerIndex].PreviewTex = _MimiMarker[_MimiMarkerIndex].MarkerTex;
					_MimiMarker[_MimiMarkerIndex].ThumbnailTex = _MimiMarker[_MimiMarkerIndex].MarkerTex;
				}, () =>
				{
					if(finishedCallBack != null)
					{
						finishedCallBack(0);
					}
				}), true);
			}
			else
			{
				if(finishedCallBack != null)
				{
					finishedCallBack(0);
				}
			}
		}
	}
	
	//现有本地下载
	public IEnumerator LoadMarker(MarkerType type,int _MimiMarkerIndex , string localPath, string id, int markerIndex, string[] markerUrl, string postfixStr, UITexture[] uiTex, Action<int> finishedCallBack)
	{
		yield return new WaitForEndOfFrame();
		StringBuilder pathBuilder = new StringBuilder();
		pathBuilder.Append( localPath );
		pathBuilder.Append( id );
		pathBuilder.Append( "_" );
		pathBuilder.Append( markerIndex );
		pathBuilder.Append( ".mimi" );
		if(!File.Exists(pathBuilder.ToString()))
		{
			
			// Without network access, or when this slot's URL is the literal "null", nothing is
			// loaded and no callback is made.
			if(Application.internetReachability != NetworkReachability.NotReachable && markerUrl[markerIndex] != "null")
			{
				// Strips localPath so that only the file name, e.g. "42_1.mimi", is passed to the
				// loader next to the directory.
				pathBuilder.Remove(0,localPath.Length);
				new Task(PhotoController.Instance.LoadTexture(markerUrl[markerIndex] + postfixStr, localPath, pathBuilder.ToString(), uiTex[markerIndex], () =>
				
				{
					uiTex[markerIndex].mainTexture.name = markerIndex.ToString();
					SetTexureStretch(uiTex[markerIndex]);
					switch(type)
					{
						case MarkerType.Marker:
							_MimiMarker[_MimiMarkerIndex].MarkerTex.Add(uiTex[markerIndex].mainTexture as Texture2D);
							break;
						case MarkerType.Preview:
							_MimiMarker[_MimiMarkerIndex].PreviewTex.Add(uiTex[markerIndex].mainTexture as Texture2D);
							break;
						case MarkerType.Thumbnail:
							_MimiMarker[_MimiMarkerIndex].ThumbnailTex.Add(uiTex[markerIndex].mainTexture as Texture2D);
							break;
					}
					// Indexes load one after another through new tasks, so each appended texture's
					// position in the list matches its markerIndex.
					markerIndex++;
					if(markerIndex < markerUrl.Length)
					{
						new Task(LoadMarker(type,_MimiMarkerIndex, localPath, id, markerIndex, markerUrl, postfixStr, uiTex, finishedCallBack), true);
					}
					else if(finishedCallBack != null)
					{
						finishedCallBack(1);
					}
				}, () =>
                            	{
					// A failed load calls back 0 and stops the chain, so later indexes are not
					// attempted.
					if(finishedCallBack != null)
					{
						finishedCallBack(0);
					}
				}), true);
				
			}
		}
		else
		{
			// Same platform-dependent file URL prefix as in GetMimiMarker.
			if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
			{
				pathBuilder.Insert(0,"file://");
			}
			else
			{
				pathBuilder.Insert(0,"file:///");
			}
			
			new Task(PhotoController.Instance.LoadTexture(pathBuilder.ToString(), uiTex[markerIndex], () =>
			{
				SetTexureStretch(uiTex[markerIndex]);
				switch(type)
				{
					case MarkerType.Marker:
						_MimiMarker[_MimiMarkerIndex].MarkerTex.Add(uiTex[markerIndex].mainTexture as Texture2D);
						break;
					case MarkerType.Preview:
						_MimiMarker[_MimiMarkerIndex].PreviewTex.Add(uiTex[markerIndex].mainTexture as Texture2D);
						break;
					case MarkerType.Thumbnail:
						_MimiMarker[_MimiMarkerIndex].ThumbnailTex.Add(uiTex[markerIndex].mainTexture as Texture2D);
						break;
				}
				markerIndex++;
				if(markerIndex < markerUrl.Length)
				{
					new Task(LoadMarker(type,_MimiMarkerIndex, localPath, id, markerIndex, markerUrl, postfixStr, uiTex, finishedCallBack), true);
				}
				else if(finishedCallBack != null)
				{
					finishedCallBack(1);
				}
			}, () =>
			{
				if(finishedCallBack != null)
				{
					finishedCallBack(0);
				}
			}), true);
			
		}
	}
	//把ID变换
	public void UpDateUploadMarker(string uid, string id)
	{
		_MimiMarker.Add(new MimiMarker(id, "-1", GetMimiMarker("-1",uid).MarkerTex, new List<Texture2D>(), new List<Texture2D>()));
		_MimiMarker.Remove(GetMimiMarker("-1",uid));
	}
	#endregion
}

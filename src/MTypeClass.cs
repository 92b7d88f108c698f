/*
 * Holds one class of units with its button, cached parent and unit list; Data, Count and IsLoaded
 * are not set by the constructor and start as null, 0 and false.
 */
using UnityEngine;
using System.Collections.Generic;

public class MTypeClass {
	public MTypeClass (string id, string name, GameObject gobj, GameObject parent, List <MClassUnit> unit) {
		ID = id;
		Name = name;
		GObj = gobj;
		Parent = parent;
		Unit = unit;
	}

	//类ID
	public string ID {get; set;}
	//类名
	public string Name {get; set;}
	//按钮
	public GameObject GObj {get; set;}
	//缓存父物体
	public GameObject Parent {get; set;}
	//该类模型数据
	public List <object> Data {get; set;}
	//该类别有多少个模型
	public int Count {get; set;}
	//是否加载过本数据
	public bool IsLoaded {get; set;}

	//类底下所有实体
	public List <MClassUnit> Unit {get; set;}
}

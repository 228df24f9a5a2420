/*
 * Wraps one decoded value and gives keyed lookups into it when that value is a Dictionary<string,
 * object>; the dictionary-backed data classes pass their raw input here and then read fields by
 * name.
 */
using System;
using System.Collections.Generic;

public class Data_base
{
	object m_Origin;

	/// <summary>
	/// Null when the wrapped value is null or is not a Dictionary&lt;string, object&gt;, such as a
	/// List&lt;object&gt;; every lookup then returns null or false.
	/// </summary>
	Dictionary<string, object> m_HashTable;

	public Data_base(object obj)
	{
		Init(obj);
	}

	public Data_base()
	{
	}


	public object data { get { return m_Origin; } }

	public virtual void Init(object obj)
	{
		m_Origin = obj;
		if (m_Origin == null)
		{
			m_HashTable = null;
		}
		else
		{
			m_HashTable = m_Origin as Dictionary<string, object>;
		}
	}

	public object getData(string name)
	{
		object ret = null;

		if (m_HashTable != null && m_HashTable.ContainsKey(name))
		{
			ret = m_HashTable[name];
		}

		return ret;
	}

	/// <summary>
	/// The error flag makes every call to this and the next two getters fail to compile.
	/// </summary>
	[Obsolete("use GetXXX extention method.", true)]
	public T getNum<T>(string name)
	{
		T ret = default(T);

		object obj = getData(name);
		if (obj != null)
		{
			System.ComponentModel.TypeConverter conv = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
			if(conv != null)
				ret = (T)conv.ConvertFromString(obj.ToString());	//注: 変換元のタイプとtypeconverterが対応していないと例外が発生する
		}

		return ret;
	}

	[Obsolete("use GetXXX extention method.", true)]
	public string getStr(string name)
	{
		object obj = getData(name);
		if (obj != null)
		{
			return obj.ToString();
		}

		return null;
	}

	[Obsolete("use GetXXX extention method.", true)]
	public bool getBool(string name)
	{
		bool ret = false;

		object obj = getData(name);
		if (obj != null && obj is bool)
		{
			ret = (bool)obj;
		}

		return ret;
	}

	/// <summary>
	/// True only when the key exists and holds a non-null value.
	/// </summary>
	public bool tryGetData(string name, out object obj)
	{
		obj = null;
		return m_HashTable != null ? m_HashTable.TryGetValue(name, out obj) && obj != null : false;
	}
}

using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;

/// <summary>
/// Declared static because C# only allows extension methods, such as the Get* readers and SetData
/// below, inside a non-generic static class.
/// </summary>
public static class Data
{
	/// <summary>
	/// Per-type cache of member-name to setter maps, filled by AutoInit the first time a type is
	/// seen and reused on every later call for that type.
	/// </summary>
	private static Dictionary<Type, Dictionary<string, Action<object,string>>> s_AutoTypeSetters = new Dictionary<Type, Dictionary<string, Action<object,string>>>();

	/// <summary>
	/// Converts by round-tripping through the value's string form, so a boxed 42 becomes "42"
	/// before the converter for T parses it. A null value throws at ToString, and text the
	/// converter cannot read throws from ConvertFromString.
	/// </summary>
	static T Convert<T>(object value)
	{
		T ret = default(T);

		var converter = TypeDescriptor.GetConverter(typeof(T));
		if(converter != null)
		{
			ret = (T)converter.ConvertFromString(value.ToString());
		}

		return ret;
	}

	/// <summary>
	/// Dispatches on member kind. Methods, constructors, events and nested types fall through to
	/// null, which is how AutoInit skips them.
	/// </summary>
	static Action<object,string> MakeSetter(MemberInfo memberInfo)
	{
		switch(memberInfo.MemberType)
		{
		case MemberTypes.Field:
			return MakeSetter(memberInfo as FieldInfo);

		case MemberTypes.Property:
			return MakeSetter(memberInfo as PropertyInfo);
		}

		return null;
	}

	/// <summary>
	/// Builds a setter only for properties with a public set accessor, since GetSetMethod() without
	/// arguments ignores non-public ones. Read-only or privately set properties return null and are
	/// never auto-filled.
	/// </summary>
	static Action<object,string> MakeSetter(PropertyInfo propertyInfo)
	{
		var setMethod = propertyInfo.GetSetMethod ();
		if (setMethod == null)
			return null;

		// Only the primitive type codes below get a setter. Arrays, lists, nullable types and
		// other classes report TypeCode.Object, reach the final return null, and are skipped.
		switch(System.Type.GetTypeCode(propertyInfo.PropertyType))
		{
		case TypeCode.Boolean:
			// Each lambda parses the incoming text with the target type's Parse, so bad text
			// throws a FormatException before the setter runs. For example, "true" sets true,
			// while "1" throws for a bool property.
			return (object o, string s) => { setMethod.Invoke (o, new object[]{ bool.Parse(s) });};
		case TypeCode.Byte:
			return (object o, string s) => { setMethod.Invoke (o, new object[]{ byte.Parse(s) });};
		case TypeCode.Char:
			return (object o, string s) => { setMethod.Invoke (o, new object[]{ char.Parse(s) });};
		case TypeCode.DateTime:
			return (object o, string s) => { setMethod.Invoke (o, new object[]{ DateTime.Parse(s) });};
		case TypeCode.Decimal:
			return (object o, string s) => { setMethod.Invoke (o, new object[]{ decimal.Parse(s) });};
		case TypeCode.Double:
			return (object o, string s) => { setMethod.Invoke (o, new object[]{ double.Parse(s) });};
		case TypeCode.Int16:
			return (object o, string s) => { setMethod.Invoke (o, new object[]{ Int16.Parse(s) });};
		case TypeCode.Int32:
			return (object o, string s) => { setMethod.Invoke (o, new object[]{ int.Parse(s) });};
		case TypeCode.Int64:
			return (object o, string s) => { setMethod.Invoke (o, new object[]{ Int64.Parse(s) });};
		case TypeCode.SByte:
			return (object o, string s) => { setMethod.Invoke (o, new object[]{ sbyte.Parse(s) });};
		case TypeCode.Single:
			return (object o, string s) => { setMethod.Invoke (o, new object[]{ Single.Parse(s) });};
		case TypeCode.String:
			// Strings are passed through unparsed, so the member receives the payload value's
			// ToString text as is.
			return (object o, string s) => { setMethod.Invoke (o, new object[]{ s });};
		case TypeCode.UInt16:
			return (object o, string s) => { setMethod.Invoke (o, new object[]{ UInt16.Parse(s) });};
		case TypeCode.UInt32:
			return (object o, string s) => { setMethod.Invoke (o, new object[]{ UInt32.Parse(s) });};
		case TypeCode.UInt64:
			return (object o, string s) => { setMethod.Invoke (o, new object[]{ UInt64.Parse(s) });};
		}

		return null;
	}

	/// <summary>
	/// Same type-code table as the property overload, but it writes the field directly with
	/// FieldInfo.SetValue. No accessor check applies, and any public field GetMembers returns gets
	/// a setter.
	/// </summary>
	static Action<object,string> MakeSetter(FieldInfo fieldInfo)
	{
		switch(System.Type.GetTypeCode(fieldInfo.FieldType))
		{
		case TypeCode.Boolean:
			return (object o, string s) => { fieldInfo.SetValue (o, bool.Parse(s));};
		case TypeCode.Byte:
			return (object o, string s) => { fieldInfo.SetValue (o, byte.Parse(s));};
		case TypeCode.Char:
			return (object o, string s) => { fieldInfo.SetValue (o, char.Parse(s));};
		case TypeCode.DateTime:
			return (object o, string s) => { fieldInfo.SetValue (o, DateTime.Parse(s));};
		case TypeCode.Decimal:
			return (object o, string s) => { fieldInfo.SetValue (o, decimal.Parse(s));};
		case TypeCode.Double:
			return (object o, string s) => { fieldInfo.SetValue (o, double.Parse(s));};
		case TypeCode.Int16:
			return (object o, string s) => { fieldInfo.SetValue (o, Int16.Parse(s));};
		case TypeCode.Int32:
			return (object o, string s) => { fieldInfo.SetValue (o, int.Parse(s));};
		case TypeCode.Int64:
			return (object o, string s) => { fieldInfo.SetValue (o, Int64.Parse(s));};
		case TypeCode.SByte:
			return (object o, string s) => { fieldInfo.SetValue (o, sbyte.Parse(s));};
		case TypeCode.Single:
			return (object o, string s) => { fieldInfo.SetValue (o, Single.Parse(s));};
		case TypeCode.String:
			return (object o, string s) => { fieldInfo.SetValue (o, s);};
		case TypeCode.UInt16:
			return (object o, string s) => { fieldInfo.SetValue (o, UInt16.Parse(s));};
		case TypeCode.UInt32:
			return (object o, string s) => { fieldInfo.SetValue (o, UInt32.Parse(s));};
		case TypeCode.UInt64:
			return (object o, string s) => { fieldInfo.SetValue (o, UInt64.Parse(s));};
		}

		return null;
	}

	/// <summary>
	/// The setter map is keyed on typeof(T), the compile-time type argument, not on data.GetType().
	/// Calling AutoInit&lt;Data_base&gt;(derived) therefore only fills members declared public on
	/// Data_base.
	/// </summary>
	public static void AutoInit<T>(T data) where T : Data_base
	{
		var type = typeof(T);

		Dictionary<string, Action<object,string>> setterDictionary;
		Action<object,string> setter;

		// The reflection scan runs once per type; afterwards only the dictionary lookup is paid.
		if (!s_AutoTypeSetters.TryGetValue (type, out setterDictionary)) {
			setterDictionary = new Dictionary<string, Action<object,string>> ();

			// Type.GetMembers() with no binding flags returns public instance and static members.
			// MakeSetter returns null for any that are not a supported field or property.
			foreach (var memberInfo in type.GetMembers()) {
				setter = MakeSetter (memberInfo);
				if (setter != null) {
					setterDictionary [memberInfo.Name] = setter;
				}
			}

			s_AutoTypeSetters [type] = setterDictionary;
		}

		// The payload must be a Dictionary<string,object>; any other type makes the as-cast yield
		// null and the foreach throw. Keys are matched case-sensitively, unmatched keys are
		// ignored, and members with no key keep their current values.
		foreach (var kvp in (data.data as Dictionary<string,object>)) {
			if (setterDictionary.TryGetValue (kvp.Key, out setter)) {
				// Every value is reduced to its string form and reparsed by the setter. A null
				// value throws at ToString, and a parse failure surfaces from inside the setter.
				setter.Invoke(data, kvp.Value.ToString ());
			}
		}
	}

	#region value extensions

	/// <summary>
	/// Unlike the numeric readers, this casts instead of parsing. The stored value must already be
	/// a boxed bool: a string "true" or an integer 1 under the key throws InvalidCastException.
	/// </summary>
	public static bool TryGetBool(this Data_base data, string name, out bool result)
	{
		object value;
		if (data.tryGetData (name, out value)) {
			result = (bool)value;
			return true;
		}
		result = false;
		return false;
	}
	
	/// <summary>
	/// Returns defaultValue only when the key is absent; a present key always yields its cast
	/// value.
	/// </summary>
	public static bool GetBool(this Data_base data, string name, bool defaultValue = false)
	{
		bool result;
		return TryGetBool (data, name, out result) ? result:defaultValue;
	}
	
	/// <summary>
	/// Parses the value's text with byte.TryParse. "200" gives 200, while "300" or "-1" fail, so
	/// GetByte falls back to its default. A present key holding null throws at ToString.
	/// </summary>
	public static bool TryGetByte(this Data_base data, string name, out byte result)
	{
		object value;
		result = default(byte);
		return data.tryGetData (name, out value) ?
			byte.TryParse (value.ToString (), out result) : false;
	}
	
	public static byte GetByte(this Data_base data, string name, byte defaultValue = 0)
	{
		byte result;
		return TryGetByte (data, name, out result) ? result : defaultValue;
	}
	
	/// <summary>
	/// Accepts any value type by calling ToString. A stored number 5 comes back as "5", while a
	/// nested list yields the list's type name rather than its contents.
	/// </summary>
	public static bool TryGetString(this Data_base data, string name, out string result)
	{
		object value;
		if(data.tryGetData (name, out value)){
			result = value.ToString();
			return true;
		}
		result = null;
		return false;
	}
	
	/// <summary>
	/// Null is the default, so callers cannot tell a missing key from one whose text is null
	/// without using TryGetString.
	/// </summary>
	public static string GetString(this Data_base data, string name, string defaultValue = null)
	{
		string result;
		return TryGetString (data, name, out result) ? result : defaultValue;
	}
	
	/// <summary>
	/// Goes through the value's text, so numbers stored as long or double both work when their text
	/// is integral. 42L gives 42, but 12.0 renders as "12" or "12.0" depending on the stored type,
	/// and "12.0" fails. "2147483648" overflows and also fails. On failure, result is 0 from
	/// TryParse.
	/// </summary>
	public static bool TryGetInt(this Data_base data, string name, out int result)
	{
		object value;
		result = default(int);
		return data.tryGetData (name, out value) ?
			int.TryParse (value.ToString (), out result) : false;
	}
	
	public static int GetInt(this Data_base data, string name, int defaultValue = 0)
	{
		int result;
		return TryGetInt (data, name, out result) ? result : defaultValue;
	}
	
	/// <summary>
	/// Negative text such as "-1" fails to parse, so GetUInt returns its default instead of
	/// wrapping around.
	/// </summary>
	public static bool TryGetUInt(this Data_base data, string name, out uint result)
	{
		object value;
		result = default(uint);
		return data.tryGetData (name, out value) ?
			uint.TryParse (value.ToString (), out result) : false;
	}
	
	public static uint GetUInt(this Data_base data, string name, uint defaultValue = 0)
	{
		uint result;
		return TryGetUInt (data, name, out result) ? result : defaultValue;
	}
	
	/// <summary>
	/// Same pattern as TryGetUInt with ulong's range, so values above uint.MaxValue read correctly
	/// here but fail in TryGetUInt.
	/// </summary>
	public static bool TryGetULong(this Data_base data, string name, out ulong result)
	{
		object value;
		result = default(ulong);
		return data.tryGetData (name, out value) ?
			ulong.TryParse (value.ToString (), out result) : false;
	}
	
	public static ulong GetULong(this Data_base data, string name, ulong defaultValue = 0)
	{
		ulong result;
		return TryGetULong (data, name, out result) ? result : defaultValue;
	}
	
	/// <summary>
	/// float.TryParse uses the current culture, so which decimal and group separators are accepted
	/// in the payload text depends on the device's culture setting.
	/// </summary>
	public static bool TryGetFloat(this Data_base data, string name, out float result)
	{
		object value;
		result = default(float);
		return data.tryGetData (name, out value) ?
			float.TryParse (value.ToString (), out result) : false;
	}
	
	public static float GetFloat(this Data_base data, string name, float defaultValue = 0)
	{
		float result;
		return TryGetFloat (data, name, out result) ? result : defaultValue;
	}
	
	/// <summary>
	/// DateTime.TryParse also uses the current culture. Text it cannot read leaves result at
	/// default(DateTime), which is DateTime.MinValue.
	/// </summary>
	public static bool TryGetDateTime(this Data_base data, string name, out DateTime result)
	{
		object value;
		result = default(DateTime);
		return data.tryGetData (name, out value) ?
			DateTime.TryParse (value.ToString (), out result) : false;
	}
	
	/// <summary>
	/// The default parameter is DateTime.MinValue, which callers can test to detect a missing or
	/// unreadable date.
	/// </summary>
	public static DateTime GetDateTime(this Data_base data, string name, DateTime defaultValue = default(DateTime))
	{
		DateTime result;
		return TryGetDateTime (data, name, out result) ? result : defaultValue;
	}

	#endregion
	
	#region data to status

	/// <summary>
	/// Maps the score payload's chip and score fields onto Status one for one; nothing is validated
	/// or merged with earlier values.
	/// </summary>
	public static void SetData(this Status status, ScoreAttackEnd.UserData data)
	{
		status.chip = data.user_chip;
		status.weekScore = data.week_hi_score;
		status.highScore = data.total_hi_score;
	}

	/// <summary>
	/// Sets lifeMax directly, then hands the stored life and regain time to Status's own methods
	/// rather than assigning them as fields.
	/// </summary>
	public static void SetData(this Status status, ScoreAttackEnd.LifeData data)
	{
		status.lifeMax = data.life_max;
		status.SetLife(data.stored_life);
		status.SetLifeRegainTime(data.regain_time);
		status.regainTimeSchedule = data.regain_time_schedule;
	}

	/// <summary>
	/// Applies the score part first, then the life part, then assigns item_list by reference. After
	/// this call, Status and the parsed result share one List object.
	/// </summary>
	public static void SetData(this Status status, ScoreAttackEnd data)
	{
		status.SetData(data.user_data);
		status.SetData(data.life_data);

		status.itemList = data.item_list;
	}

	/// <summary>
	/// StoryEnd carries a ScoreAttackEnd in src, so this simply reuses the ScoreAttackEnd overload
	/// on it.
	/// </summary>
	public static void SetData(this Status status, StoryEnd data)
	{
		status.SetData(data.src);
	}

	#endregion

	/// <summary>
	/// Continue response; every field falls back to 0 when its key is missing or not an integer.
	/// </summary>
	public class DoContinue : Data_base
	{
		public int result { get; set; }

		public int user_cube { get; set; }

		public DoContinue(object obj) : base(obj)
		{
			result = Data.GetInt(this, "result", 0);//--->case 0:not enough cube, 1:success
			user_cube = Data.GetInt(this, "user_cube", 0);
		}
	}

	/// <summary>
	/// Stage settings record. Scalar keys fall back to 0 or null, while the two list keys fall back
	/// to empty arrays, so those arrays are never null after construction.
	/// </summary>
	public class Data_stageInfo : Data_base
	{
		public int stage_id { get; set; }

		public string stage_num { get; set; }

		public int stage_restrict { get; set; }

		public int stage_restrict_count { get; set; }

		public int star_1_score { get; set; }

		public int star_2_score { get; set; }

		public int star_3_score { get; set; }

		public int restore_limit { get; set; }

		public float chip_ratio { get; set; }
		
		public int board_exchange { get; set; }
		
		public int fever_flag { get; set; }
		
		public int spark_flag { get; set; }
		
		public int check_mate_type { get; set; }
		
		public int[] possible_item_list { get; set; }
		
		public string image_path { get; set; }
		
		public Data_stageInfo.Data_CompleteList[] complete_list { get; set; }
		
		public Data_stageInfo.Data_ContinuePossible continue_possible { get; set; }

		public int bgm_no { get; set; }
		
		public Data_stageInfo(object obj) : base(obj)
		{	
			stage_id = Data.GetInt(this, "stage_id", 0);
			stage_num = Data.GetString(this, "stage_num", null);
			stage_restrict = Data.GetInt(this, "stage_restrict", 0);
			stage_restrict_count = Data.GetInt(this, "stage_restrict_count", 0);
			star_1_score = Data.GetInt(this, "star_1_score", 0);
			star_2_score = Data.GetInt(this, "star_2_score", 0);
			star_3_score = Data.GetInt(this, "star_3_score", 0);
			restore_limit = Data.GetInt(this, "restore_limit", 0);
			chip_ratio = Data.GetFloat(this, "chip_ratio", 0);
			check_mate_type = Data.GetInt(this, "check_mate_type", 0);
			image_path = Data.GetString(this, "image_path", null);
			board_exchange = Data.GetInt(this, "board_exchange", 0);
			fever_flag = Data.GetInt(this, "fever_flag", 0);
			spark_flag = Data.GetInt(this, "spark_flag", 0);
			object obj1;
			// Missing key yields an empty array. A present key whose value is not a List<object>
			// makes the as-cast null, and Select then throws ArgumentNullException.
			if(!tryGetData("possible_item_list", out obj1))
			{
				possible_item_list = new int[0];
			}
			else
			{
				// Each element is parsed with int.Parse on its text, so ["3", 7] becomes [3, 7].
				// Unlike GetInt there is no default, and a non-integer element throws.
				possible_item_list = (obj1 as List<object>).Select(o => int.Parse(o.ToString())).ToArray();
			}
			object obj2;
			if(!tryGetData("complete_list", out obj2))
			{
				complete_list = new Data_CompleteList[0];
			}
			else
			{
				// Each list element is its own payload object and is wrapped in a
				// Data_CompleteList that reads its four integer keys.
				complete_list = (obj2 as List<object>).Select(o => new Data_CompleteList(o)).ToArray();
			}
			// Always constructed, whatever getData returns for the key, so continue_possible is
			// never null; its two fields default to 0.
			continue_possible = new Data_ContinuePossible(getData("continue_possible"));
			bgm_no = Data.GetInt(this, "bgm_no", 0);
		}
		
		// ステージクリア条件リスト(ここから)
		public class Data_CompleteList : Data_base
		{
			public int complete_id { get; set; }
			public int complete_param1 { get; set; }
			public int complete_param2 { get; set; }
			public int complete_secret { get; set; }

			public Data_CompleteList(object obj) : base(obj)
			{
				complete_id = Data.GetInt(this, "complete_id", 0);
				complete_param1 = Data.GetInt(this, "complete_param1", 0);
				complete_param2 = Data.GetInt(this, "complete_param2", 0);
				complete_secret = Data.GetInt(this, "complete_secret", 0);
			}
		}
		// ステージクリア条件リスト(ここまで)

		// コンティニュー失敗条件リスト(ここから)
		public class Data_ContinuePossible : Data_base
		{
			public int continue_flag { get; set; }
			public int continue_param { get; set; }

			public Data_ContinuePossible(object obj) : base(obj)
			{
				continue_flag = Data.GetInt(this, "continue_flag", 0);
				continue_param = Data.GetInt(this, "continue_param", 0);
			}
		}
		// コンティニュー失敗条件リスト(ここまで)
	}

	/// <summary>
	/// Area list entry. unlock_conditions falls back to an empty array when absent, and the appear
	/// and disappear dates are kept as raw strings rather than parsed.
	/// </summary>
	public class Data_getAreaList : Data_base
	{
		public int area_id { get; set; }
		
		public string area_num { get; set; }
		
		public string area_name { get; set; }
		
		public int area_type_id { get; set; }
		
		public int area_completed { get; set; }
		
		public int star_completed { get; set; }
		
		public int area_new { get; set; }
		
		public int unlocked { get; set; }
		
		public int lock_cd { get; set; }

		public Data_UnlockConditions[] unlock_conditions { get; set; }

		public int force_unlock_cube { get; set; }
		
		public int hide_flg { get; set; }
		
		public int finded { get; set; }

		public string image_path { get; set; }

		public string button_image_path { get; set; }
		
		public int sort_id { get; set; }

		public string description { get; set; }
		
		public string area_appear_date { get; set; }
		
		public string area_disappear_date { get; set; }
		
		public string main_image_path { get; set; }
		
		public string area_overview { get; set; }
		
		public int difficulty_cd { get; set; }
		
		public int unlock_chip { get; set; }
		
		public string clear_reward { get; set; }

		public Data_getAreaList(object obj) : base(obj)
		{	
			area_id = Data.GetInt(this, "area_id", 0);
			area_num = Data.GetString(this, "area_num", null);
			area_name = Data.GetString(this, "area_name", null);
			area_type_id = Data.GetInt(this, "area_type_id", 0);
			area_completed = Data.GetInt(this, "area_completed", 0);
			star_completed = Data.GetInt(this, "star_completed", 0);
			area_new = Data.GetInt(this, "area_new", 0);
			unlocked = Data.GetInt(this, "unlocked", 0);
			lock_cd = Data.GetInt(this, "lock_cd", 0);
			object obj1;
			if(!tryGetData("unlock_conditions", out obj1))
			{
				unlock_conditions = new Data_UnlockConditions[0];
			}
			else
			{
				// Same list pattern as the stage lists: a present key must hold a List<object>,
				// and each element becomes a Data_UnlockConditions.
				unlock_conditions = (obj1 as List<object>).Select(o => new Data_UnlockConditions(o)).ToArray();
			}
			force_unlock_cube = Data.GetInt(this, "force_unlock_cube", 0);
			hide_flg = Data.GetInt(this, "hide_flg", 0);
			finded = Data.GetInt(this, "finded", 0);
			image_path = Data.GetString(this, "image_path", null);
			button_image_path = Data.GetString(this, "button_image_path", null);
			sort_id = Data.GetInt(this, "sort_id", 0);
			description = Data.GetString(this, "description", null);
			area_appear_date = Data.GetString(this, "area_appear_date", null);
			area_disappear_date = Data.GetString(this, "area_disappear_date", null);
			main_image_path = Data.GetString(this, "main_image_path", null);
			area_overview = Data.GetString(this, "area_overview", null);
			difficulty_cd = Data.GetInt(this, "difficulty_cd", 0);
			unlock_chip = Data.GetInt(this, "unlock_chip", 0);
			clear_reward = Data.GetString(this, "clear_reward", null);
		}
		// 解放条件リスト(ここから)
		public class Data_UnlockConditions : Data_base
		{
			public int unlock_cd { get; set; }
			public int unlock_cost { get; set; }

			public Data_UnlockConditions(object obj) : base(obj)
			{
				unlock_cd = Data.GetInt(this, "unlock_cd", 0);
				unlock_cost = Data.GetInt(this, "unlock_cost", 0);
			}
		}
		// 解放条件リスト(ここまで)
	}

	/// <summary>
	/// Area progress record; each value is read from the key of the same name and defaults to 0.
	/// </summary>
	public class Data_getAreaInfo : Data_base
	{
		public int area_id { get; set; }
		public int stage_id { get; set; }
		public int stageStar { get; set; }
		public int highscore { get; set; }
		public int clear_cd { get; set; }
		public int continue_cube { get; set; }
		public int story_exist { get; set; }

		public Data_getAreaInfo(object obj) : base(obj)
		{
			area_id = Data.GetInt(this, "area_id", 0);
			stage_id = Data.GetInt(this, "stage_id", 0);
			highscore = Data.GetInt(this, "highscore", 0);
			clear_cd = Data.GetInt(this, "clear_cd", 0);
			continue_cube = Data.GetInt(this, "continue_cube", 0);
			story_exist = Data.GetInt(this, "story_exist", 0);
			stageStar = Data.GetInt(this, "stageStar", 0);
		}
	}

	/// <summary>
	/// Stage layout and spawn tables. Every list stays null when its key is absent or not a list,
	/// so callers must null-check each one.
	/// </summary>
	public class GetStageType : Data_base
	{
		public List<StagePanel> stage_panels { get; set; }

		public List<AppearRate> appear_rate
		{
			get
			{
				// appear_rate_list is only ever assigned a non-empty list or left null, so index 0
				// exists whenever the list is non-null.
				return appear_rate_list == null ? null : appear_rate_list [0];
			}
		}

		public List<List<AppearRate>> appear_rate_list { get; set; }
		
		public List<int> appear_list { get; set; }
		
		public List<MealRate> meal_rate { get; set; }

		public List<MealList> meal_list { get; set; }

		public int restore_limit { get; set; }
		
		public List<AppearPanel> appear_panel { get; set; }
		
		public List<ReplacePanel> replace_panel { get; set; }
		
		public List<AppearMax> appear_max { get; set; }

		/// <summary>
		/// Deep copy: each element is rebuilt through its own copy constructor, so the copy shares
		/// no element objects with src. Null lists in src stay null here.
		/// </summary>
		public GetStageType(Data.GetStageType src)
		{
			if (src.stage_panels != null) {
				stage_panels = src.stage_panels.Select (p => new StagePanel (p)).ToList ();
			}
			if (src.appear_rate_list != null) {
				// Copies both levels of the nested list, building a new inner list and new
				// AppearRate objects for each phase.
				appear_rate_list = src.appear_rate_list.Select (l => l.Select (r => new AppearRate (r)).ToList ()).ToList ();
			}
			if (src.appear_list != null) {
				appear_list = new List<int> (src.appear_list);
			}
			if (src.meal_rate != null) {
				meal_rate = src.meal_rate.Select (r => new MealRate (r)).ToList ();
			}
			if (src.meal_list != null) {
				meal_list = src.meal_list.Select (m => new MealList (m)).ToList ();
			}

			restore_limit = src.restore_limit;

			if (src.appear_panel != null) {
				appear_panel = src.appear_panel.Select (p => new AppearPanel (p)).ToList ();
			}
			if (src.replace_panel != null) {
				replace_panel = src.replace_panel.Select (p => new ReplacePanel (p)).ToList ();
			}
			if (src.appear_max != null) {
				appear_max = src.appear_max.Select (m => new AppearMax (m)).ToList ();
			}
		}
		
		/// <summary>
		/// Parses from a payload object; each section below is optional and leaves its list null
		/// when missing.
		/// </summary>
		public GetStageType(object obj) : base(obj)
		{
			//stage_panels
			var list1 = getData("stage_panels") as List<object>;
			if(list1 != null){
				stage_panels = list1.Select(o => new StagePanel(o)).ToList();
			}
			//appear_rate
			var rate_list = new List<List<AppearRate>>();
			// Reads keys "appear_rate", "appear_rate1" up to "appear_rate9" in order and stops at
			// the first missing one. With appear_rate, appear_rate1 and appear_rate3 present, only
			// two lists are kept, because the gap at appear_rate2 ends the scan.
			for(var i = 0; i < 10; i++){
				var list = getData("appear_rate"+(i == 0? string.Empty:i.ToString())) as List<object>;
				if(list == null){
					break;
				}
				rate_list.Add(list.Select(o => new AppearRate(o)).ToList());
			}
			if(rate_list.Count > 0){
				appear_rate_list = rate_list;
			}
			//appear_list
			var list2 = getData("appear_list") as List<object>;
			if(list2 != null){
				// Elements are full panel objects, but only their panel_id is kept, so appear_list
				// holds ids; a missing or non-integer id becomes 0.
				appear_list = list2.Select(o => Data.GetInt(new Data_base(o), "panel_id", 0)).ToList();
			}
			//meal_rate
			var list3 = getData("meal_rate") as List<object>;
			if(list3 != null){
				meal_rate = list3.Select(o => new MealRate(o)).ToList();
			}
			//meal_list
			var list4 = getData("meal_list") as List<object>;
			if(list4 != null){
				meal_list = list4.Select(o => new MealList(o)).ToList();
			}
			//restore_limit
			restore_limit = Data.GetInt(this, "restore_limit", 0);

			//appear_panel
			var list5 = getData("appear_panel") as List<object>;
			if(list5 != null){
				// Sorted ascending by appear_time. Enumerable.OrderBy is stable, so entries with
				// equal times keep their payload order.
				appear_panel = list5.Select(o => new AppearPanel(o)).OrderBy(d => d.appear_time).ToList();
			}
			//replace_panel
			var list6 = getData("replace_panel") as List<object>;
			if(list6 != null){
				// Sorted by appear_time the same way as appear_panel, with ties kept in payload
				// order.
				replace_panel = list6.Select(o => new ReplacePanel(o)).OrderBy(d => d.appear_time).ToList();
			}
			//appear_max
			var list7 = getData("appear_max") as List<object>;
			if(list7 != null){
				appear_max = list7.Select(o => new AppearMax(o)).ToList();
			}
		}
		
		// ステージパネルリスト(ここから)
		public class StagePanel : Data_base
		{
			/// <summary>
			/// Copy constructor used by the GetStageType deep copy; it copies the three integers.
			/// </summary>
			public StagePanel(Data.GetStageType.StagePanel src)
			{
				panel_x = src.panel_x;
				panel_y = src.panel_y;
				panel_id = src.panel_id;
			}
			
			public int panel_x { get; set; }
			
			public int panel_y { get; set; }
			
			public int panel_id { get; set; }
			
			/// <summary>
			/// Reads one board cell: grid position and panel id, each defaulting to 0.
			/// </summary>
			public StagePanel(object obj) : base(obj)
			{
				panel_x = Data.GetInt(this, "panel_x", 0);
				panel_y = Data.GetInt(this, "panel_y", 0);
				panel_id = Data.GetInt(this, "panel_id", 0);
			}
		}
		// ステージパネルリスト(ここまで)
		
		// パネル数上限リスト(ここから)
		public class AppearMax : Data_base
		{
			/// <summary>
			/// Copy constructor for the per-panel limit entry.
			/// </summary>
			public AppearMax(Data.GetStageType.AppearMax src)
			{
				panel_id = src.panel_id;
				panel_max = src.panel_max;
			}
			
			public int panel_id { get; set; }
			
			public int panel_max { get; set; }
			
			public AppearMax(object obj) : base(obj)
			{
				panel_id = Data.GetInt(this, "panel_id", 0);
				panel_max = Data.GetInt(this, "panel_max", 0);
			}
		}
		// パネル数上限リスト(ここまで)
		
		// 出現率リスト(ここから)
		public class AppearRate : Data_base
		{
			/// <summary>
			/// Copy constructor for one weighted spawn entry.
			/// </summary>
			public AppearRate(Data.GetStageType.AppearRate src)
			{
				panel_id = src.panel_id;
				panel_rate = src.panel_rate;
			}
			
			public int panel_id { get; set; }
			
			public int panel_rate { get; set; }
			
			public AppearRate(object obj) : base(obj)
			{
				panel_id = Data.GetInt(this, "panel_id", 0);
				panel_rate = Data.GetInt(this, "panel_rate", 0);
			}
		}
		// 出現率リスト(ここまで)
		
		//外部設定出現リスト(ここから)
		public class AppearPanel : Data_base
		{
			/// <summary>
			/// Copy constructor for a timed spawn entry.
			/// </summary>
			public AppearPanel(Data.GetStageType.AppearPanel src)
			{
				appear_time = src.appear_time;
				panel_id = src.panel_id;
			}
			
			public int appear_time { get; set; }
			
			public int panel_id { get; set; }
			
			public AppearPanel(object obj) : base(obj)
			{
				appear_time = Data.GetInt(this, "appear_time", 0);
				panel_id = Data.GetInt(this, "panel_id", 0);
			}
		}
		//外部設定出現リスト(ここまで)
		
		// 強制変更リスト(ここから)
		public class ReplacePanel : Data_base
		{
			/// <summary>
			/// Copy constructor for a timed replacement entry, which also copies the grid position.
			/// </summary>
			public ReplacePanel(Data.GetStageType.ReplacePanel src)
			{
				appear_time = src.appear_time;
				panel_id = src.panel_id;
				panel_x = src.panel_x;
				panel_y = src.panel_y;
			}

			public int appear_time { get; set; }
			
			public int panel_x { get; set; }
			
			public int panel_y { get; set; }
			
			public int panel_id { get; set; }
			
			public ReplacePanel(object obj) : base(obj)
			{
				appear_time = Data.GetInt(this, "appear_time", 0);
				panel_id = Data.GetInt(this, "panel_id", 0);
				panel_x = Data.GetInt(this, "panel_x", 0);
				panel_y = Data.GetInt(this, "panel_y", 0);
			}
		}
		// 強制変更リスト(ここまで)
		
		// エサ出現率リスト(ここから)
		public class MealRate : Data_base
		{
			/// <summary>
			/// Copy constructor; meal_scale is the only float field and is copied as is.
			/// </summary>
			public MealRate(Data.GetStageType.MealRate src)
			{
				meal_id = src.meal_id;
				meal_rate = src.meal_rate;
				meal_hp = src.meal_hp;
				meal_scale = src.meal_scale;
				meal_eat_bonus = src.meal_eat_bonus;
			}

			public int meal_id { get; set; }
			
			public int meal_rate { get; set; }
			
			public int meal_hp { get; set; }
			
			public float meal_scale { get; set; }
			
			public int meal_eat_bonus { get; set; }
			
			/// <summary>
			/// meal_scale is read with GetFloat, so its text is parsed under the current culture
			/// like every float here.
			/// </summary>
			public MealRate(object obj) : base(obj)
			{
				meal_id = Data.GetInt(this, "meal_id", 0);
				meal_rate = Data.GetInt(this, "meal_rate", 0);
				meal_hp = Data.GetInt(this, "meal_hp", 0);
				meal_scale = Data.GetFloat(this, "meal_scale", 0);
				meal_eat_bonus = Data.GetInt(this, "meal_eat_bonus", 0);
			}
		}
		// エサ出現率リスト(ここまで)
		
		// エサ出現条件リスト(ここから)
		public class MealList : Data_base
		{
			/// <summary>
			/// Copy constructor; this entry carries no rate, unlike MealRate.
			/// </summary>
			public MealList(Data.GetStageType.MealList src)
			{
				meal_id = src.meal_id;
				meal_hp = src.meal_hp;
				meal_scale = src.meal_scale;
				meal_eat_bonus = src.meal_eat_bonus;
			}

			public int meal_id { get; set; }
			
			public int meal_hp { get; set; }
			
			public float meal_scale { get; set; }
			
			public int meal_eat_bonus { get; set; }
			
			public MealList(object obj) : base(obj)
			{
				meal_id = Data.GetInt(this, "meal_id", 0);
				meal_hp = Data.GetInt(this, "meal_hp", 0);
				meal_scale = Data.GetFloat(this, "meal_scale", 0);
				meal_eat_bonus = Data.GetInt(this, "meal_eat_bonus", 0);
			}
		}
		// エサ出現条件リスト(ここまで)
	}

	/// <summary>
	/// Round-end result. user_data and life_data are always constructed, and item_list becomes an
	/// empty list when its key is absent or not a list.
	/// </summary>
	public class ScoreAttackEnd : Data_base
	{
		public int story_exist;
		public UserData user_data;
		public LifeData life_data;
		public List<Data_user_item> item_list;

		public ScoreAttackEnd(object obj) : base(obj)
		{
			//クエスト終了後の戦記の有無(story_exist)
			story_exist = Data.GetInt(this, "story_exist", 0);
			//ユーザースコア(user_data)
			user_data = new UserData(getData("user_data"));
			//プレイヤーのチケットの状態情報(life_data)
			life_data = new LifeData(getData("life_data"));
			//取得したアイテムリスト(item_list)
			item_list = (getData("item_list") as List<object> ?? new List<object>()).Select(o => new Data_user_item(o)).ToList();
		}

		public class UserData : Data_base
		{
			//ユーザースコア(user_chip)
			public int user_chip;
			//週スコア(week_hi_score)
			public int week_hi_score;
			//トータルスコア(total_hi_score)
			public int total_hi_score;

			public UserData(object obj) : base(obj)
			{
				//ユーザースコア
				user_chip = Data.GetInt(this, "user_chip", 0);
				//週スコア
				week_hi_score = Data.GetInt(this, "week_hi_score", 0);
				//トータルスコア
				total_hi_score = Data.GetInt(this, "total_hi_score", 0);
			}
		}

		/// <summary>
		/// Life state. The two uncommented fields are read like the others, with
		/// regain_time_schedule defaulting to 0 and token to null.
		/// </summary>
		public class LifeData : Data_base
		{
			//残りライフ数
			public int stored_life;
			//保有ライフの最大値
			public int life_max;
			//ライフ回復までの秒数
			public int regain_time;
			public int regain_time_schedule;
			public string token;

			public LifeData(object obj) : base(obj)
			{
				//残りライフ数
				stored_life = Data.GetInt(this, "stored_life", 0);
				//保有ライフの最大値
				life_max = Data.GetInt(this, "life_max", 0);
				//ライフ回復までの秒数
				regain_time = Data.GetInt(this, "regain_time", 0);
				regain_time_schedule = Data.GetInt(this, "regain_time_schedule", 0);
				token = Data.GetString(this, "token", null);
			}
		}
	}

	/// <summary>
	/// Round-start response. result is compared against the constants below, and a missing result
	/// reads as 0, which matches none of them.
	/// </summary>
	public class ScoreAttackStart : Data_base
	{
		public static readonly int SUCCESS = 1;
		public static readonly int FAILED_USE_ITEM = -1;
		public static readonly int FAILED_USE_LIFE = -2;

		public int result;
		public Data_life life_data;
		public Animal[] animal_list;
		public GetStageType stage_data;
		public List<Data_user_item> item_list;
		public ScoreAttackStart.GameImage game_image { get; set; }

		/// <summary>
		/// Missing animal_list and item_list give empty collections, stage_data is always
		/// constructed, and game_image stays null unless its key is present.
		/// </summary>
		public ScoreAttackStart(object obj) : base(obj)
		{
			result = Data.GetInt(this, "result", 0);
			life_data = new Data_life(getData("life_data"));
			object obj1;
			if(!tryGetData("animal_list", out obj1))
			{
				animal_list = new Animal[0];
			}
			else
			{
				animal_list = (obj1 as List<object>).Select(o => new Animal(o)).ToArray();
			}
			stage_data = new Data.GetStageType(getData("stage_data"));
			object obj2;
			if(!tryGetData("item_list", out obj2))
			{
				item_list = new List<Data_user_item>();
			}
			else
			{
				item_list = (obj2 as List<object>).Select(o => new Data_user_item(o)).ToList();
			}
			object obj3;
			if(tryGetData("game_image", out obj3))
			{
				// Only built when the key exists, so game_image may be null on a successfully
				// parsed start response.
				game_image = new ScoreAttackStart.GameImage(obj3);
			}
		}

		public class Animal : Data_base
		{
			public int usr_animal_id;
			public int mst_animal_id;
			public int user_animal_lv;
			public int user_animal_exp;
			public int user_animal_atk;
			public int use_flag;
			public int leader_flag;

			public Animal(object obj) : base(obj)
			{
				usr_animal_id = Data.GetInt(this, "usr_animal_id", 0);
				mst_animal_id = Data.GetInt(this, "mst_animal_id", 0);
				user_animal_lv = Data.GetInt(this, "user_animal_lv", 0);
				user_animal_exp = Data.GetInt(this, "user_animal_exp", 0);
				user_animal_atk = Data.GetInt(this, "user_animal_atk", 0);
				use_flag = Data.GetInt(this, "use_flag", 0);
				leader_flag = Data.GetInt(this, "leader_flag", 0);
			}
		}

		/// <summary>
		/// Image layout for a round, with one entry per main image and per fever image.
		/// </summary>
		public class GameImage : Data_base
		{
			public ScoreAttackStart.GameImage.Main[] main { get; set; }

			public ScoreAttackStart.GameImage.Fever[] fever { get; set; }

			public GameImage(object obj) : base(obj)
			{
				// Both keys must hold lists. An absent or non-list value makes Select throw
				// ArgumentNullException and aborts the whole ScoreAttackStart constructor.
				main = (getData("main") as List<object>).Select(o => new ScoreAttackStart.GameImage.Main(o)).ToArray();
				fever = (getData("fever") as List<object>).Select(o => new ScoreAttackStart.GameImage.Fever(o)).ToArray();
			}

			public class ImageInfo : Data_base
			{
				public float x { get; set; }

				public float y { get; set; }

				public float scale { get; set; }
				
				public float rot { get; set; }
				
				public int depth { get; set; }
				
				public bool xReverse { get; set; }

				/// <summary>
				/// scale defaults to 1 while the other numbers default to 0. xReverse goes through
				/// GetBool, which casts, so it must be stored as a boolean, not as text or a
				/// number.
				/// </summary>
				public ImageInfo(object obj) : base(obj)
				{
					//x
					x = Data.GetFloat(this, "x", 0);
					//y
					y = Data.GetFloat(this, "y", 0);
					//scale
					scale = Data.GetFloat(this, "scale", 1f);
					//rot
					rot = Data.GetFloat(this, "rot", 0);
					//depth
					depth = Data.GetInt(this, "depth", 0);
					//xReverse
					xReverse = Data.GetBool(this, "xReverse", false);
				}
			}

			/// <summary>
			/// The x, y, scale, rot, depth and xReverse properties forward to imageInfo, so reads
			/// and writes go to that object, and they throw if imageInfo is set to null.
			/// </summary>
			public class Main : Data_base
			{
				public string image { get; set; }
				
				public float x { 
					get { return imageInfo.x; }
					set { imageInfo.x = value; }
				}
				
				public float y { 
					get { return imageInfo.y; }
					set { imageInfo.y = value; }
				}
				
				public float scale { 
					get { return imageInfo.scale; }
					set { imageInfo.scale = value; }
				}
				
				public float rot { 
					get { return imageInfo.rot; }
					set { imageInfo.rot = value; }
				}
				
				public int depth { 
					get { return imageInfo.depth; }
					set { imageInfo.depth = value; }
				}
				
				public bool xReverse { 
					get { return imageInfo.xReverse; }
					set { imageInfo.xReverse = value; }
				}
				
				public string anim { get; set; }

				public ScoreAttackStart.GameImage.ImageInfo imageInfo { get; set; }

				public Main(object obj) : base(obj)
				{
					image = Data.GetString(this, "image", null);
					// Built from the same payload object as Main itself, so the position keys sit
					// beside "image" and "anim" rather than under a nested key.
					imageInfo = new ScoreAttackStart.GameImage.ImageInfo(obj);
					anim = Data.GetString(this, "anim", null);
				}
			}

			/// <summary>
			/// Unlike Main, the two placements come from nested "left" and "right" objects, each
			/// parsed into its own ImageInfo.
			/// </summary>
			public class Fever : Data_base
			{
				public string image { get; set; }

				public ScoreAttackStart.GameImage.ImageInfo left { get; set; }

				public ScoreAttackStart.GameImage.ImageInfo right { get; set; }

				public Fever(object obj) : base(obj)
				{
					image = Data.GetString(this, "image", null);
					left = new ScoreAttackStart.GameImage.ImageInfo(getData("left"));
					right = new ScoreAttackStart.GameImage.ImageInfo(getData("right"));
				}
			}
		}
	}

	/// <summary>
	/// Parses the same payload as ScoreAttackEnd and exposes its members through src. The setters
	/// write through to src, so SetData(StoryEnd) sees any changes made here.
	/// </summary>
	public class StoryEnd : Data_base
	{
		public ScoreAttackEnd src { get; private set; }
		
		public int story_exist { get { return src.story_exist; } set{ src.story_exist = value; } }
		
		public ScoreAttackEnd.UserData user_data { get { return src.user_data; } set{ src.user_data = value; } }
		
		public ScoreAttackEnd.LifeData life_data { get { return src.life_data; } set{ src.life_data = value; } }

		public List<Data_user_item> item_list { get { return src.item_list; } set{ src.item_list = value; } }

		public StoryEnd(object obj) : base(obj)
		{
			src = new Data.ScoreAttackEnd(obj);
		}
	}
}

/*
 * Fills {Name}, {Name.Member} and {Name(args)} placeholders in SQL text with values read by
 * reflection, either from a form or from a static class in the Business.Sys namespace. RegexSql
 * hands each regex match to MemberValue. MemberValue looks for a property, field or method of that
 * name, walking up the base types, and throws when none fits. Also holds the base form and the
 * per-table settings kept by sheets.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace XmlForm.XForm
{
	/// <summary>
	/// 框架窗体
	/// </summary>
	public class XForm : Form
	{
		/// <summary>单据名对应的主表名</summary>
		public static string GetTableName(string sheetName)
		{
			return sheetName;
		}
	}

	/// <summary>
	/// 单据定义中一个表的属性
	/// </summary>
	public struct TablePropertyStruct
	{
		public string SQL;
		public string Filter;
		public bool Load;
	}

	public static class XFormYaccClass
	{
		/// <summary>
		/// Group 1 is the name, group 2 a member after a dot, and group 3 the text in parentheses.
		/// The dot and the parentheses exclude each other, so {User.HostName} fills groups 1 and 2
		/// and {F(a,b)} fills groups 1 and 3.
		/// </summary>
		private static readonly Regex Placeholder = new Regex(@"\{(\w+)(?:\.(\w+)|\(([^)]*)\))?\}");

		/// <summary>
		/// 以窗体的成员（属性、字段、方法，{方法(参数,参数)} 的参数为字符串）或 Business.Sys 的静态类（User、Sheet、Domain、Version）
		/// 填充 {Name} 与 {Name.Member}，值中的单引号加倍（quote 为 false 时值原样填入，如新行的默认值）
		/// </summary>
		public static string RegexSql(string sql, object form, bool quote = true)
		{
			return Placeholder.Replace(sql, m =>
			{
				Type type = typeof(Business.Sys.User).Assembly.GetType("Business.Sys." + m.Groups[1].Value);
				// The form is skipped only for {Class.Member} where Class is a Business.Sys class;
				// {Name} and {Name(args)} always come from the form.
				object value = type != null && m.Groups[2].Success ? null : MemberValue(form.GetType(), form, m.Groups[1].Value, m.Groups[3]);
				if (m.Groups[2].Success)
					value = type != null ? MemberValue(type, null, m.Groups[2].Value, m.Groups[3]) : MemberValue(value.GetType(), value, m.Groups[2].Value, m.Groups[3]);
				// Doubling quotes keeps the value inside a SQL string literal; a null value
				// becomes empty text.
				return quote ? Convert.ToString(value).Replace("'", "''") : Convert.ToString(value);
			});
		}

		private static object MemberValue(Type type, object target, string name, Group arguments)
		{
			string[] args = arguments.Success ? arguments.Value.Split(',') : new string[0];
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
			// Base types are walked one at a time because a base class's private members are not
			// returned through a derived type.
			for (Type t = type; t != null; t = t.BaseType)
			{
				PropertyInfo property = arguments.Success ? null : t.GetProperty(name, flags);
				if (property != null)
					return property.GetValue(target, null);
				FieldInfo field = arguments.Success ? null : t.GetField(name, flags);
				if (field != null)
					return field.GetValue(target);
				// With arguments only methods count; the first with that name and parameter count
				// gets the comma-split strings untrimmed, so {F(a, b)} passes "a" and " b".
				foreach (MethodInfo method in t.GetMethods(flags))
					if (method.Name == name && method.GetParameters().Length == args.Length)
						return method.Invoke(target, args);
			}
			throw new ArgumentException("SQL 占位符 {" + name + "} 无法识别");
		}
	}
}

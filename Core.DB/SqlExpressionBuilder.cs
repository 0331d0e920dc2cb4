/*
 * Turns predicate lambdas and entity types into SELECT, UPDATE and DELETE text, reading table
 * names from the Table attribute. A private ExpressionVisitor writes the WHERE clause by appending
 * to a string as it walks the tree. With no predicate, UPDATE and DELETE fall back to [Key]
 * columns compared with @parameters named after the properties.
 */
namespace Core.DB;

using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using System.Reflection;
using Core.DB.Interfaces;
using Core.Resources;

public static class SqlExpressionBuilder {
	public static string ToSelect<T>(this Expression<Func<T, bool>> expression) where T : ITableModel {
		var table = Attributes.GetAttribute<TableAttribute>(typeof(T)) ?? throw new NotImplementedException("Table attribute not implemented");

		var visitor = new ExpressionToSqlVisitor();
		var where = visitor.Translate(expression);

		return $"SELECT * FROM {table.Name} WHERE {where}";
	}

	/// <summary>
	/// Sets every column but the [Key] ones to the parameter named after its property.
	/// </summary>
	public static string ToUpdate<T>(this Expression<Func<T, bool>> expression) where T : ITableModel {
		var table = Attributes.GetAttribute<TableAttribute>(typeof(T)) ?? throw new NotImplementedException("Table attribute not implemented");

		// For a type with a [Key] Id and a Name property, SET assigns @Name to the Name column,
		// and the WHERE without a predicate matches Id to @Id. SET always covers every non-key
		// property, even when a predicate is given.
		var set = string.Join(", ", Columns<T>(false));

		return $"UPDATE {table.Name} SET {set} WHERE {Where(expression)}";
	}

	public static string ToDelete<T>(this Expression<Func<T, bool>> expression) where T : ITableModel {
		var table = Attributes.GetAttribute<TableAttribute>(typeof(T)) ?? throw new NotImplementedException("Table attribute not implemented");

		return $"DELETE FROM {table.Name} WHERE {Where(expression)}";
	}

	/// <summary>
	/// With no expression, the [Key] columns must equal the parameters named after their properties.
	/// </summary>
	private static string Where<T>(Expression<Func<T, bool>> expression) {
		if (expression != null)
			return new ExpressionToSqlVisitor().Translate(expression);

		var keys = Columns<T>(true);
		// A type with no [Key] properties and no predicate throws here instead of producing an
		// unfiltered statement.
		return keys.Length > 0 ? string.Join(" AND ", keys) : throw new NotImplementedException("Key attribute not implemented");
	}

	private static string[] Columns<T>(bool key) {
		return typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
			.Where(p => p.IsDefined(typeof(KeyAttribute)) == key)
			.Select(p => $"{Extensions.DataRowExtensions.GetColumnName(p)} = @{p.Name}")
			.ToArray();
	}

	private class ExpressionToSqlVisitor : ExpressionVisitor {
		/// <summary>
		/// The text builds up across visits, so each translation uses a new visitor.
		/// </summary>
		private string _where = "";

		public string Translate(Expression expression) {
			Visit(expression);
			return _where;
		}

		protected override Expression VisitBinary(BinaryExpression node) {
			_where += "(";
			Visit(node.Left);
			var operatorAt = _where.Length;

			// Only the six comparisons are handled. && and || also arrive as binary nodes and
			// throw here, after the left side has already been written.
			_where += node.NodeType switch {
				ExpressionType.Equal => " = ",
				ExpressionType.NotEqual => " <> ",
				ExpressionType.GreaterThan => " > ",
				ExpressionType.LessThan => " < ",
				ExpressionType.GreaterThanOrEqual => " >= ",
				ExpressionType.LessThanOrEqual => " <= ",
				_ => throw new NotSupportedException($"Operador {node.NodeType} não suportado.")
			};

			Visit(node.Right);
			// SQL matches NULL only through IS [NOT] NULL.
			if (_where[operatorAt..] is " = NULL" or " <> NULL")
				_where = _where[..operatorAt] + (node.NodeType == ExpressionType.Equal ? " IS NULL" : " IS NOT NULL");
			_where += ")";
			return node;
		}

		protected override Expression VisitMember(MemberExpression node) {
			if (node.Member.MemberType == MemberTypes.Property && node.Expression?.NodeType == ExpressionType.Parameter) {
				var column = node.Member.GetCustomAttribute<ColumnAttribute>();
				_where += column?.Name ?? node.Member.Name;
				return node;
			}

			// Anything else, such as a captured local or a property of another object, is
			// evaluated now and written as a literal value.
			var value = Expression.Lambda(node).Compile().DynamicInvoke();
			AppendValue(value);
			return node;
		}

		protected override Expression VisitConstant(ConstantExpression node) {
			AppendValue(node.Value);
			return node;
		}

		// Values are written as the query parameters are, so both read the same on every culture.
		private void AppendValue(object value) {
			_where += QueryFormatter.FormatParameterValue(value);
		}
	}
}

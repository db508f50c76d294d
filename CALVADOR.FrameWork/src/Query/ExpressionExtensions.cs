/*
 * Builds LINQ expression trees from runtime strings. CommandFunc turns a GridAction's FilterField
 * rules into a predicate lambda, CommandOrder and CommandThenOrder add sorting by a property name,
 * and WhereIn builds an equality chain over a list of values. Property resolves dotted names into
 * nested member access, and the And/Or wrappers let conditions be chained fluently. The IQueryable
 * calls are only composed here; they run when the provider enumerates the query.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Collections.Generic;

namespace CALVADOR.FrameWork.Query
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// Creates a bitwise AND expression.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Expression And(this Expression left, Expression right)
        {
            // For bool operands this still evaluates both sides; CommandFunc joins its conditions
            // with AndAlso and OrElse instead.
            return Expression.And(left, right);
        }

        /// <summary>
        /// Creates a conditional AND that evaluates the second operand only if it determines the result.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Expression AndAlso(this Expression left, Expression right)
        {
            return Expression.AndAlso(left, right);
        }

        /// <summary>
        /// Creates a bitwise OR expression.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Expression Or(this Expression left, Expression right)
        {
            return Expression.Or(left, right);
        }

        /// <summary>
        /// Creates a conditional OR expression that evaluates the second operand only if it determines the result.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Expression OrElse(this Expression left, Expression right)
        {
            return Expression.OrElse(left, right);
        }

        /// <summary>
        /// Builds access one segment at a time, each on top of the previous: "Order.Customer.Name"
        /// becomes expression.Order.Customer.Name. A segment that is no property or field of the
        /// current type, or an empty segment, throws ArgumentException.
        /// </summary>
        public static Expression Property(this Expression expression, string propertyName)
        {
            Expression body = null;

            if (propertyName.IndexOf('.') > -1)
            {
                string[] names = propertyName.Split('.');
                foreach (string item in names)
                {
                    if (body == null)
                        body = Expression.Property(expression, item);
                    else
                        body = Expression.Property(body, item);
                }
            }
            else
                body = Expression.Property(expression, propertyName);

            return body;
        }

        /// <summary>
        /// try catch method
        /// </summary>
        /// <param name="action"></param>
        private static void TryCatch(Action action)
        {
            try
            {
                // Any exception from the action reaches the caller as the same exception object.
                action();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Get expression func include where collection
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="gridAction"></param>
        /// <returns></returns>
        public static Expression<Func<T, bool>> CommandFunc<T>(this GridAction gridAction)
        {
            Type type = typeof(T);
            // The parameter is named after the type; the name matters only when the lambda is
            // printed.
            var parameter = Expression.Parameter(type, type.Name);
            
            // body collects the and-joined conditions and bodyRight the or-joined ones; the two
            // are merged only after every rule has been read.
            Expression body = null;
            Expression bodyRight = null;

            TryCatch(() =>
            {
                // Ordering by qureyType, nulls first, only changes nesting within each
                // accumulator. Rules made by FilterFactory leave qureyType null, so they all join
                // with and.
                gridAction.filters.OrderBy(x => x.qureyType).ToList().ForEach(item =>
                {
                    PropertyInfo pi = null;
                    Type ownerType = type;
                    
                    // Walks the property types of the leading segments so that pi describes the
                    // last one; an unknown middle segment makes GetProperty return null, and the
                    // next step throws.
                    if (item.propertyName.IndexOf('.') > -1)
                    {
                        string[] names = item.propertyName.Split('.');
                        int lastIndex = names.Length - 1;
                        for (int i = 0; i < lastIndex; i++)
                        {
                            ownerType = ownerType.GetProperty(names[i]).PropertyType;
                        }
                        pi = ownerType.GetProperty(names[lastIndex]);
                    }
                    else
                        pi = ownerType.GetProperty(item.propertyName);

                    // This return leaves only the ForEach callback, so a rule whose final property
                    // is unknown is skipped and the loop goes on.
                    if (pi == null)
                        return;

                    Expression orBody = null;
                   
                    // An unrecognized comparison name leaves orBody null and the rule is dropped.
                    switch (item.propertyType.ToLower())
                    {
                        case "contains":
                            // Constant requires propertyValue to be assignable to the property
                            // type: an int value for a long property throws ArgumentException. The
                            // string methods also need the property itself to be a string.
                            orBody = Expression.Call(
                                parameter.Property(item.propertyName),
                                typeof(string).GetMethod("Contains", new Type[] { typeof(string) }),
                                Expression.Constant(item.propertyValue, pi.PropertyType)
                                );
                            break;
                        case "startswith":
                            orBody = Expression.Call(
                                parameter.Property(item.propertyName),
                                typeof(string).GetMethod("StartsWith", new Type[] { typeof(string) }),
                                Expression.Constant(item.propertyValue, pi.PropertyType)
                                );
                            break;
                        case "endswith":
                            orBody = Expression.Call(
                                parameter.Property(item.propertyName),
                                typeof(string).GetMethod("EndsWith", new Type[] { typeof(string) }),
                                Expression.Constant(item.propertyValue, pi.PropertyType)
                                );
                            break;
                        case "equal":
                            orBody = Expression.Equal(
                                parameter.Property(item.propertyName),
                                Expression.Constant(item.propertyValue, pi.PropertyType)
                                );
                            break;
                        case "less":
                            // The ordering comparisons need the property type to define the
                            // operator; string does not, so a "less" rule on a string property
                            // throws InvalidOperationException.
                            orBody = Expression.LessThan(
                                parameter.Property(item.propertyName),
                                Expression.Constant(item.propertyValue, pi.PropertyType)
                                );
                            break;
                        case "greater":
                            orBody = Expression.GreaterThan(
                                parameter.Property(item.propertyName),
                                Expression.Constant(item.propertyValue, pi.PropertyType)
                                );
                            break;
                        case "lessorequal":
                            orBody = Expression.LessThanOrEqual(
                                parameter.Property(item.propertyName),
                                Expression.Constant(item.propertyValue, pi.PropertyType)
                                );
                            break;
                        case "greaterorequal":
                            orBody = Expression.GreaterThanOrEqual(
                                parameter.Property(item.propertyName),
                                Expression.Constant(item.propertyValue, pi.PropertyType)
                                );
                            break;
                        default:
                            break;
                    }

                    if (orBody != null)
                    {
                        // A null qureyType counts as and; only "or", in any letter case, goes to
                        // the or accumulator.
                        switch ((item.qureyType == null)?"and":item.qureyType.ToLower())
                        {
                            case "or":
                                if (bodyRight == null)
                                    bodyRight = orBody;
                                else
                                    bodyRight = bodyRight.OrElse(orBody);
                                break;
                            default:
                                if (body == null)
                                    body = orBody;
                                else
                                    body = body.AndAlso(orBody);
                                break;
                        }                     
                    }
                });
            });

            // With no usable rules the result is null, not an always-true lambda, so callers must
            // check it before passing it to Where.
            if (body == null && bodyRight == null) return null;
            // Otherwise the result is the and-part AndAlso the or-part: for rules a (and), b (or)
            // and c (or) the result is a && (b || c).
            if (body == null && bodyRight != null) body = bodyRight;
            else if (body != null && bodyRight != null) body = body.AndAlso(bodyRight);
            var lambda = Expression.Lambda<Func<T, bool>>(body, parameter);
            return lambda;
        }
     
        /// <summary>
        /// linq 拓展 相当于sql中 Order By
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="orderName"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public static IQueryable<T> CommandOrder<T>(this IQueryable<T> source, string orderName, string orderType)
        {
            if (source == null) throw new ArgumentNullException("source is null");

            var parameter = Expression.Parameter(source.ElementType, "t");
            // orderName must be a direct property or field of the element type; unlike Property
            // above, dotted paths are not resolved here.
            var property = Expression.Property(parameter, orderName);
            var sort = Expression.Lambda(property, parameter);

            // Builds the same tree that a typed OrderBy call would produce, with the key type
            // taken from the property. Any orderType other than "asc", compared
            // case-insensitively, sorts descending, and a null orderType throws.
            var call = Expression.Call(
                typeof(Queryable),
                (orderType.ToLower() == "asc") ? "OrderBy" : "OrderByDescending",
                new[] { source.ElementType, property.Type },
                source.Expression,
                Expression.Quote(sort));

            return source.Provider.CreateQuery<T>(call);
        }

        /// <summary>
        /// linq 拓展 相当于sql中  Order By  后面的拓展
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="orderName"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public static IQueryable<T> CommandThenOrder<T>(this IQueryable<T> source, string orderName, string orderType)
        {
            if (source == null) throw new ArgumentNullException("source is null");

            var parameter = Expression.Parameter(source.ElementType, "t");
            var property = Expression.Property(parameter, orderName);
            var sort = Expression.Lambda(property, parameter);

            // ThenBy accepts only ordered sources, so source.Expression must already have an
            // ordered type; otherwise Expression.Call finds no matching method and throws.
            var call = Expression.Call(
                typeof(Queryable),
                (orderType.ToLower() == "asc") ? "ThenBy" : "ThenByDescending",
                new[] { source.ElementType, property.Type },
                source.Expression,
                Expression.Quote(sort));

            return source.Provider.CreateQuery<T>(call);
        }

        #region Linq WhereIn 拓展

        /// <summary>
        /// Build the lambda that contains the where in logic.
        /// </summary>
        /// <typeparam name="TElement"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="propertySelector"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static Expression<Func<TElement, bool>> BuildWhereInExpression<TElement, TValue>(
            Expression<Func<TElement, TValue>> propertySelector, IEnumerable<TValue> values)
        {
            // The selector's own parameter is reused so that its body can be embedded directly in
            // each equality test.
            var parameter = propertySelector.Parameters.FirstOrDefault();

            if (parameter == null)
                throw new ArgumentNullException("WhereIn propertySelector is null");

            // An empty value list gives a lambda that is always false, so WhereIn with no values
            // matches no rows.
            if (!values.Any())
            {
                var e = Expression.Parameter(typeof(TElement), "e");
                var constant = Expression.Constant(false, typeof(bool));
                return Expression.Lambda<Func<TElement, bool>>(constant, e);
            }

            // e.property == value1, e.property == value2, e.property == value3
            var equalExpressions = values.Select(value => Expression.Equal(propertySelector.Body,
                                                            Expression.Constant(value, typeof(TValue))));
            // e.property == value1 Or e.property == value2 Or e.property == value3
            var body = equalExpressions.Aggregate<Expression>((accumulate, equal) => Expression.Or(accumulate, equal));

            return Expression.Lambda<Func<TElement, bool>>(body, parameter);
        }
        
        /// <summary>
        /// Filter a sequence of values based on a list of values.
        /// </summary>
        /// <typeparam name="TElement"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="source"></param>
        /// <param name="propertySelector"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static IQueryable<TElement> WhereIn<TElement, TValue>(
            this IQueryable<TElement> source, 
            Expression<Func<TElement, TValue>> propertySelector,
             params TValue[] values)
        {
            // The values array is passed as IEnumerable and read twice, once by Any and once by
            // Select.
            return source.Where(BuildWhereInExpression(propertySelector, values));
        }
        #endregion
    }
}

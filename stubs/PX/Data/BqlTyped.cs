// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: typed BQL fields, constants and chainable conditions.
using System;
using System.Collections.Generic;

namespace PX.Data.BQL
{
    public interface IBqlDataType { }
    public interface IBqlString : IBqlDataType { }
    public interface IBqlInt : IBqlDataType { }
    public interface IBqlShort : IBqlDataType { }
    public interface IBqlLong : IBqlDataType { }
    public interface IBqlDecimal : IBqlDataType { }
    public interface IBqlDouble : IBqlDataType { }
    public interface IBqlBool : IBqlDataType { }
    public interface IBqlGuid : IBqlDataType { }
    public interface IBqlDateTime : IBqlDataType { }
    public interface IBqlByteArray : IBqlDataType { }
    public interface IBqlCastableTo : IBqlDataType { }

    /// <summary>A condition that can be continued with .And&lt;&gt; / .Or&lt;&gt; (left to right).</summary>
    public abstract class BqlChainableConditionBase<TLeft> : IBqlCond
    {
        /// <summary>
        /// Conditions are computed in memory against a BqlContext, one row at a time, unlike the
        /// real framework, which translates these BQL types into SQL.
        /// </summary>
        bool IBqlCond.Eval(BqlContext ctx) => EvalCond(ctx);
        internal virtual bool EvalCond(BqlContext ctx) => BqlEval.Cond(typeof(TLeft), ctx);

        public sealed class And<TNext> : BqlChainableConditionBase<And<TNext>>
        {
            internal override bool EvalCond(BqlContext ctx)
            {
                bool left = BqlEval.Cond(typeof(TLeft), ctx);
                bool right = BqlEval.Cond(typeof(TNext), ctx);
                return left && right;
            }
        }

        public sealed class Or<TNext> : BqlChainableConditionBase<Or<TNext>>
        {
            internal override bool EvalCond(BqlContext ctx)
            {
                bool left = BqlEval.Cond(typeof(TLeft), ctx);
                bool right = BqlEval.Cond(typeof(TNext), ctx);
                return left || right;
            }
        }
    }

    /// <summary>A bracketed condition.</summary>
    public sealed class Brackets<TCondition> : BqlChainableConditionBase<Brackets<TCondition>>
    {
        internal override bool EvalCond(BqlContext ctx) => BqlEval.Cond(typeof(TCondition), ctx);
    }

    /// <summary>Classic comparison applied to an operand (as a condition).</summary>
    public sealed class Compare<TOperand, TComparison> : BqlChainableConditionBase<Compare<TOperand, TComparison>>
    {
        internal override bool EvalCond(BqlContext ctx) => BqlEval.Compare(typeof(TComparison), BqlEval.Value(typeof(TOperand), ctx), ctx);
    }

    /// <summary>Comparisons of an operand, written as Operand.IsEqual&lt;X&gt; ...</summary>
    public abstract class BqlOperand<TOperand, TBqlType>
    {
        private static int? Cmp(Type right, BqlContext ctx)
        {
            object l = BqlEval.Value(typeof(TOperand), ctx);
            object r = BqlEval.Value(right, ctx);
            return BqlEval.CompareValues(l, r);
        }

        public sealed class IsEqual<TRight> : BqlChainableConditionBase<IsEqual<TRight>>
        {
            internal override bool EvalCond(BqlContext ctx) => Cmp(typeof(TRight), ctx) == 0;
        }
        public sealed class IsNotEqual<TRight> : BqlChainableConditionBase<IsNotEqual<TRight>>
        {
            internal override bool EvalCond(BqlContext ctx) { int? c = Cmp(typeof(TRight), ctx); return c != null && c != 0; }
        }
        public sealed class IsGreater<TRight> : BqlChainableConditionBase<IsGreater<TRight>>
        {
            internal override bool EvalCond(BqlContext ctx) => Cmp(typeof(TRight), ctx) > 0;
        }
        public sealed class IsGreaterEqual<TRight> : BqlChainableConditionBase<IsGreaterEqual<TRight>>
        {
            internal override bool EvalCond(BqlContext ctx) => Cmp(typeof(TRight), ctx) >= 0;
        }
        public sealed class IsLess<TRight> : BqlChainableConditionBase<IsLess<TRight>>
        {
            internal override bool EvalCond(BqlContext ctx) => Cmp(typeof(TRight), ctx) < 0;
        }
        public sealed class IsLessEqual<TRight> : BqlChainableConditionBase<IsLessEqual<TRight>>
        {
            internal override bool EvalCond(BqlContext ctx) => Cmp(typeof(TRight), ctx) <= 0;
        }
        public sealed class IsNull : BqlChainableConditionBase<IsNull>
        {
            internal override bool EvalCond(BqlContext ctx) => BqlEval.Value(typeof(TOperand), ctx) == null;
        }
        public sealed class IsNotNull : BqlChainableConditionBase<IsNotNull>
        {
            internal override bool EvalCond(BqlContext ctx) => BqlEval.Value(typeof(TOperand), ctx) != null;
        }
    }

    /// <summary>A field as operand, with its parameter forms (FromCurrent, Required) and sort forms.</summary>
    public abstract class BqlField<TField, TBqlType> : BqlOperand<TField, TBqlType>
    {
        public sealed class FromCurrent : BqlOperand<FromCurrent, TBqlType>, IBqlValue
        {
            object IBqlValue.Eval(BqlContext ctx) => ctx.CurrentValue(typeof(TField));
        }
        public sealed class Required : BqlOperand<Required, TBqlType>, IBqlValue
        {
            object IBqlValue.Eval(BqlContext ctx) => ctx.NextParam();
        }
        public sealed class AsOptional : BqlOperand<AsOptional, TBqlType>, IBqlValue
        {
            object IBqlValue.Eval(BqlContext ctx)
            {
                bool has = ctx.HasNextParam;
                object p = ctx.NextParam();
                return has && p != null ? p : ctx.CurrentValue(typeof(TField));
            }
        }
        public sealed class Asc : IBqlSort
        {
            void IBqlSort.AddTo(List<KeyValuePair<Type, bool>> order) => order.Add(new KeyValuePair<Type, bool>(typeof(TField), false));
        }
        public sealed class Desc : IBqlSort
        {
            void IBqlSort.AddTo(List<KeyValuePair<Type, bool>> order) => order.Add(new KeyValuePair<Type, bool>(typeof(TField), true));
        }
    }

    /// <summary>Typed field and constant bases: BqlString.Field&lt;f&gt;, BqlString.Constant&lt;c&gt;, ...</summary>
    public abstract class BqlType<TBqlType, TValue> where TBqlType : IBqlDataType
    {
        public abstract class Field<TSelf> : BqlField<TSelf, TBqlType>, IBqlField { }

        public abstract class Constant<TSelf> : BqlOperand<TSelf, TBqlType>, IBqlValue
        {
            protected Constant(TValue value) { Value = value; }
            public TValue Value { get; }
            object IBqlValue.Eval(BqlContext ctx) => Value;

            public sealed class AsString : BqlOperand<AsString, IBqlString>, IBqlValue
            {
                object IBqlValue.Eval(BqlContext ctx) => DacInfo.Convert(BqlEval.Value(typeof(TSelf), ctx), typeof(string));
            }
            public sealed class AsInt : BqlOperand<AsInt, IBqlInt>, IBqlValue
            {
                object IBqlValue.Eval(BqlContext ctx) => DacInfo.Convert(BqlEval.Value(typeof(TSelf), ctx), typeof(int?));
            }
        }
    }

    public abstract class BqlString : BqlType<IBqlString, string> { }
    public abstract class BqlInt : BqlType<IBqlInt, int> { }
    public abstract class BqlShort : BqlType<IBqlShort, short> { }
    public abstract class BqlLong : BqlType<IBqlLong, long> { }
    public abstract class BqlDecimal : BqlType<IBqlDecimal, decimal> { }
    public abstract class BqlDouble : BqlType<IBqlDouble, double> { }
    public abstract class BqlBool : BqlType<IBqlBool, bool> { }
    public abstract class BqlGuid : BqlType<IBqlGuid, Guid> { }
    public abstract class BqlDateTime : BqlType<IBqlDateTime, DateTime> { }
    public abstract class BqlByteArray : BqlType<IBqlByteArray, byte[]> { }

    /// <summary>Positional parameters of fluent queries.</summary>
    public sealed class P
    {
        private P() { }
        public sealed class AsGuid : BqlOperand<AsGuid, IBqlGuid>, IBqlValue { object IBqlValue.Eval(BqlContext ctx) => ctx.NextParam(); }
        public sealed class AsInt : BqlOperand<AsInt, IBqlInt>, IBqlValue { object IBqlValue.Eval(BqlContext ctx) => ctx.NextParam(); }
        public sealed class AsString : BqlOperand<AsString, IBqlString>, IBqlValue { object IBqlValue.Eval(BqlContext ctx) => ctx.NextParam(); }
        public sealed class AsBool : BqlOperand<AsBool, IBqlBool>, IBqlValue { object IBqlValue.Eval(BqlContext ctx) => ctx.NextParam(); }
        public sealed class AsDecimal : BqlOperand<AsDecimal, IBqlDecimal>, IBqlValue { object IBqlValue.Eval(BqlContext ctx) => ctx.NextParam(); }
        public sealed class AsDateTime : BqlOperand<AsDateTime, IBqlDateTime>, IBqlValue { object IBqlValue.Eval(BqlContext ctx) => ctx.NextParam(); }
    }
}

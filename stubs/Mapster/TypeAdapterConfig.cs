// Stand-in for Mapster's TypeAdapterConfig / TypeAdapterSetter / Adapt extensions, with only what
// part 028's ModelMapper calls: explicit member maps (NewConfig<S, D>().Map(d => d.X, s => s.Y)),
// Compile(), and Adapt to a new or an existing object. Members are set through their setters,
// private ones included, as Mapster does; members of the same name are mapped by convention.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Mapster
{
    public class TypeAdapterConfig
    {
        private readonly Dictionary<Tuple<Type, Type>, List<Action<object, object>>> _maps =
            new Dictionary<Tuple<Type, Type>, List<Action<object, object>>>();
        private readonly List<Action> _pending = new List<Action>();

        public TypeAdapterSetter<TSource, TDestination> NewConfig<TSource, TDestination>()
        {
            var members = new List<Action<object, object>>();
            _maps[Tuple.Create(typeof(TSource), typeof(TDestination))] = members;
            return new TypeAdapterSetter<TSource, TDestination>(this, members);
        }

        internal void Defer(Action build) => _pending.Add(build);

        /// <summary>Builds every member map now, so a wrong one fails here rather than on first use.</summary>
        public void Compile()
        {
            foreach (var build in _pending) build();
            _pending.Clear();
        }

        internal void Apply(Type source, Type destination, object from, object to)
        {
            Compile();
            if (!_maps.TryGetValue(Tuple.Create(source, destination), out var members))
                throw new InvalidOperationException($"No mapping from {source} to {destination}");
            // By convention first: each member with a setter (private too) takes the source's readable member of its name and type.
            foreach (var property in destination.GetProperties())
            {
                var get = source.GetProperty(property.Name)?.GetGetMethod();
                if (property.GetSetMethod(true) != null && get != null && property.PropertyType.IsAssignableFrom(get.ReturnType))
                    property.GetSetMethod(true).Invoke(to, new[] { get.Invoke(from, null) });
            }
            foreach (var member in members) member(from, to);
        }
    }

    public class TypeAdapterSetter<TSource, TDestination>
    {
        private readonly TypeAdapterConfig _config;
        private readonly List<Action<object, object>> _members;

        internal TypeAdapterSetter(TypeAdapterConfig config, List<Action<object, object>> members)
        {
            _config = config;
            _members = members;
        }

        public TypeAdapterSetter<TSource, TDestination> Map<TDestinationMember, TSourceMember>(
            Expression<Func<TDestination, TDestinationMember>> member, Expression<Func<TSource, TSourceMember>> source)
        {
            _config.Defer(() =>
            {
                var property = (member.Body as MemberExpression)?.Member as PropertyInfo
                    ?? throw new ArgumentException("not a property: " + member);
                var setter = property.GetSetMethod(true) ?? throw new ArgumentException("no setter: " + member);
                var get = source.Compile();
                _members.Add((from, to) =>
                {
                    object value = get((TSource)from);
                    if (value != null && !property.PropertyType.IsInstanceOfType(value))
                        value = property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, value.ToString()) : Convert.ChangeType(value, property.PropertyType);
                    setter.Invoke(to, new[] { value });
                });
            });
            return this;
        }
    }

    public static class TypeAdapterExtensions
    {
        public static TDestination Adapt<TSource, TDestination>(this TSource source, TypeAdapterConfig config)
        {
            var destination = (TDestination)Activator.CreateInstance(typeof(TDestination), true);
            config.Apply(typeof(TSource), typeof(TDestination), source, destination);
            return destination;
        }

        public static TDestination Adapt<TSource, TDestination>(this TSource source, TDestination destination, TypeAdapterConfig config)
        {
            config.Apply(typeof(TSource), typeof(TDestination), source, destination);
            return destination;
        }
    }
}

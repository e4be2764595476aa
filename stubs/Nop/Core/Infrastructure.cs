// Stand-in of the host (nopCommerce): engine context, startup contract, file provider and the type finder.
using System.Reflection;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Core.Infrastructure
{
    /// <summary>Resolves services from the current request, else the scheduler's task scope, else the root.</summary>
    public class NopEngine
    {
        private static readonly AsyncLocal<IServiceProvider> TaskScope = new();

        public NopEngine(IServiceProvider root) => ServiceProvider = root;

        public IServiceProvider ServiceProvider { get; }

        /// <summary>Makes the services of a scope the scheduler opened current for this async flow.</summary>
        public static void SetTaskScope(IServiceProvider services) => TaskScope.Value = services;

        private IServiceProvider Current =>
            ServiceProvider.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? TaskScope.Value ?? ServiceProvider;

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        /// <summary>
        /// An unregistered type is built here from the current provider's services by
        /// ActivatorUtilities, whereas nopCommerce's Resolve returns null for it and leaves
        /// building such types to ResolveUnregistered.
        /// </summary>
        public object Resolve(Type type) => Current.GetService(type) ?? ActivatorUtilities.CreateInstance(Current, type);
    }

    public static class EngineContext
    {
        /// <summary>
        /// This is a plain property that stays null until startup code assigns it, whereas
        /// nopCommerce's EngineContext.Current creates the engine on first read.
        /// </summary>
        public static NopEngine Current { get; set; }
    }

    /// <summary>Configures services and middleware at application start.</summary>
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    /// <summary>Finds types in the loaded assemblies.</summary>
    public static class TypeFinder
    {
        /// <summary>
        /// Only assemblies named Nop, or referencing one named Nop, are scanned here, whereas
        /// nopCommerce's type finder scans every loaded assembly except those matching its skip
        /// patterns.
        /// </summary>
        public static IEnumerable<Assembly> Assemblies => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == "Nop") || a.GetName().Name == "Nop");

        public static IEnumerable<Type> FindClassesOfType(Type assignTypeFrom) => Assemblies
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
            .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && IsAssignable(assignTypeFrom, t));

        public static Type FindType(string name) => Assemblies.Select(a => a.GetType(name.Split(',')[0].Trim())).FirstOrDefault(t => t != null);

        private static bool IsAssignable(Type from, Type type)
        {
            if (!from.IsGenericTypeDefinition)
                return from.IsAssignableFrom(type);
            for (var t = type; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == from)
                    return true;
            return type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == from);
        }
    }

    public interface INopFileProvider
    {
        string Combine(params string[] paths);
        string MapPath(string path);
        bool DirectoryExists(string path);
        void CreateDirectory(string path);
        void DeleteDirectory(string path);
        bool FileExists(string filePath);
        void DeleteFile(string filePath);
        Task<byte[]> ReadAllBytesAsync(string filePath);
        Task WriteAllBytesAsync(string filePath, byte[] bytes);
        string ReadAllText(string path, Encoding encoding);
        void WriteAllText(string path, string contents, Encoding encoding);
        string GetFileName(string path);
        string GetFileNameWithoutExtension(string filePath);
        string GetFileExtension(string filePath);
        string GetDirectoryName(string path);
        string[] GetFiles(string directoryPath, string searchPattern = "", bool topDirectoryOnly = true);
        IEnumerable<string> EnumerateFiles(string directoryPath, string searchPattern, bool topDirectoryOnly = true);
        DateTime GetCreationTime(string path);
    }

    /// <summary>Files on disk; "~/" paths are mapped under the host's root folder.</summary>
    public class NopFileProvider : INopFileProvider
    {
        private readonly string _root;

        public NopFileProvider(string root) => _root = root;

        public string Combine(params string[] paths) => Path.Combine(paths);

        public string MapPath(string path) =>
            Path.Combine(_root, path.Replace("~/", "").TrimStart('/').Replace('/', Path.DirectorySeparatorChar));

        public bool DirectoryExists(string path) => Directory.Exists(path);
        public void CreateDirectory(string path) => Directory.CreateDirectory(path);
        public void DeleteDirectory(string path) { if (Directory.Exists(path)) Directory.Delete(path, true); }
        public bool FileExists(string filePath) => File.Exists(filePath);
        public void DeleteFile(string filePath) { if (File.Exists(filePath)) File.Delete(filePath); }
        public Task<byte[]> ReadAllBytesAsync(string filePath) => File.ReadAllBytesAsync(filePath);
        public Task WriteAllBytesAsync(string filePath, byte[] bytes) => File.WriteAllBytesAsync(filePath, bytes);
        public string ReadAllText(string path, Encoding encoding) => File.ReadAllText(path, encoding);
        public void WriteAllText(string path, string contents, Encoding encoding) => File.WriteAllText(path, contents, encoding);
        public string GetFileName(string path) => Path.GetFileName(path);
        public string GetFileNameWithoutExtension(string filePath) => Path.GetFileNameWithoutExtension(filePath);
        public string GetFileExtension(string filePath) => Path.GetExtension(filePath);
        public string GetDirectoryName(string path) => Path.GetDirectoryName(path);
        public DateTime GetCreationTime(string path) => File.GetCreationTime(path);

        public string[] GetFiles(string directoryPath, string searchPattern = "", bool topDirectoryOnly = true) =>
            EnumerateFiles(directoryPath, searchPattern, topDirectoryOnly).ToArray();

        public IEnumerable<string> EnumerateFiles(string directoryPath, string searchPattern, bool topDirectoryOnly = true) =>
            Directory.EnumerateFiles(directoryPath, string.IsNullOrEmpty(searchPattern) ? "*" : searchPattern,
                topDirectoryOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories);
    }
}

namespace Nop.Core.Infrastructure.Mapper
{
    using System.Linq.Expressions;
    using Mapster;

    /// <summary>The mapping configuration every profile adds to.</summary>
    public static class AutoMapperConfiguration
    {
        public static TypeAdapterConfig Config { get; } = new();
    }

    /// <summary>A mapper profile: CreateMap/ForMember/Ignore configure Mapster.</summary>
    public abstract class BaseMapperProfile
    {
        protected MappingExpression<TSource, TDestination> CreateMap<TSource, TDestination>() =>
            new(AutoMapperConfiguration.Config.NewConfig<TSource, TDestination>());
    }

    public class MappingExpression<TSource, TDestination>
    {
        private readonly TypeAdapterSetter<TSource, TDestination> _setter;

        public MappingExpression(TypeAdapterSetter<TSource, TDestination> setter) => _setter = setter;

        public MappingExpression<TSource, TDestination> ForMember<TMember>(Expression<Func<TDestination, TMember>> member,
            Action<MemberOptions> options)
        {
            var memberOptions = new MemberOptions();
            options(memberOptions);
            if (memberOptions.Ignored)
                _setter.Ignore(((MemberExpression)member.Body).Member.Name);
            return this;
        }
    }

    public class MemberOptions
    {
        public bool Ignored { get; private set; }
        public void Ignore() => Ignored = true;
    }
}

/*
 * Implements the IPrimalCms and IPrimalDownloads interfaces by handing every call to a Refit
 * IRequestBuilder. Each method boxes its arguments into an object array in declaration order. It
 * asks the builder for a request function keyed by the method name and an array of parameter
 * types, runs that function with the shared HttpClient, casts the returned object to the
 * interface's Task type and awaits it. Every interface method has two bodies: a public one, and an
 * explicit interface implementation with its own type array of equal contents. Calls made through
 * the interface reach the explicit one. PreserveAttribute and the empty module initializer only
 * add markers and have no runtime behaviour of their own.
 */
#nullable enable annotations
#pragma warning disable 1591
#pragma warning disable CS1573
#pragma warning disable CS1712
#pragma warning disable SA1205
// ReSharper disable CheckNamespace
// ReSharper disable BuiltInTypeReferenceStyle
// ReSharper disable FormatStringProblem
// ReSharper disable InconsistentNaming
// ReSharper disable JoinDeclarationAndInitializer
// ReSharper disable RedundantNameQualifier
// ReSharper disable RedundantUsingDirective
// ReSharper disable SuggestVarOrType_BuiltInTypes
// ReSharper disable UnusedParameter.Local
// ReSharper disable TooManyDeclarations
namespace TalroRio.Horizon.InfrastructureRefitInternalGenerated
{
    /// <summary>
    /// Applied without arguments to Generated and to each client class below, so AllMembers and
    /// Conditional stay false everywhere this code uses it. The AttributeUsage list lets it sit on
    /// almost any kind of type or member.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    sealed class PreserveAttribute : global::System.Attribute 
    {
        //
        // Summary:
        //     Flag to say that we want to preserve the whole class
        public bool AllMembers;
        //
        // Summary:
        //     If Conditional is set, this is only applied on implicitly linked modules.
        public bool Conditional;
    
    }
}
namespace Refit.Implementation
{
    /// <summary>
    /// A static container with no state. Each nested client class is independent of the others and
    /// depends only on the HttpClient and IRequestBuilder passed to its constructor.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Reflection.Obfuscation(Exclude = true)]
    [global::TalroRio.Horizon.InfrastructureRefitInternalGenerated.Preserve]
    static class Generated
    {

        /// <summary>
        /// ModuleInitializer makes the runtime call this once when the module loads, before other
        /// code in the module runs. The body is empty. The DynamicDependency attribute with All
        /// tells trimming tools to keep every member of Generated, including its nested client
        /// classes.
        /// </summary>
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All, typeof(global::Refit.Implementation.Generated))]
        public static void Initialize()
        {
        }


        /// <summary>
        /// Holds no per-call state. Each call builds a fresh argument array and reads two readonly
        /// references, so a call's outcome depends only on its arguments and on what the builder
        /// returns for the name and type array.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Reflection.Obfuscation(Exclude = true)]
        [global::TalroRio.Horizon.InfrastructureRefitInternalGenerated.Preserve]
        class TalroRioHorizonInfrastructurePrimalCoreIPrimalCms : global::TalroRio.Horizon.Infrastructure.PrimalCore.IPrimalCms
        {
            
            /// <summary>
            /// Source of every request function in this class. The class asks it again on every
            /// call and does not store the returned delegate.
            /// </summary>
            readonly IRequestBuilder requestBuilder;
            
            /// <summary>
            /// Neither argument is checked here. A null requestBuilder surfaces as a
            /// NullReferenceException on the first method call, not at construction.
            /// </summary>
            public TalroRioHorizonInfrastructurePrimalCoreIPrimalCms(global::System.Net.Http.HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <summary>
            /// Parameter types of GetServersAsync in declaration order. Together with the method
            /// name they are the key the builder uses to find the matching interface method, so any
            /// change to that signature must be mirrored here in the same order.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::System.String) };

            /// <summary>
            /// Example of the order rule: FetchNewsAsync(string sort, int limit, string status)
            /// maps to String, Int32, String. Reordering the signature without reordering this
            /// array would leave the key out of step with the method.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::System.String), typeof(global::System.Int32), typeof(global::System.String) };

            /// <summary>
            /// The FetchNewsAsync key with one more String at the end, for the type parameter of
            /// FetchFeaturedAsync.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(global::System.String), typeof(global::System.Int32), typeof(global::System.String), typeof(global::System.String) };

            /// <summary>
            /// Arrays 2 to 4 repeat arrays 0 to 2 for the explicit implementations below. Their
            /// contents are equal, so the public and explicit bodies of one method give the builder
            /// identical keys.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(global::System.String) };

            static readonly global::System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(global::System.String), typeof(global::System.Int32), typeof(global::System.String) };

            static readonly global::System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(global::System.String), typeof(global::System.Int32), typeof(global::System.String), typeof(global::System.String) };

            /// <inheritdoc />
            public global::System.Net.Http.HttpClient Client { get; }
            
            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.ServerDataWrapperDto> GetServersAsync(global::System.String cacheControl)
            {
                // Values sit in the same positions as their types in the type array, so each value
                // lines up with its type entry.
                var ______arguments = new object[] { cacheControl };
                // The builder returns a delegate taking the HttpClient and the argument array and
                // returning object. The cast to the interface's Task type throws
                // InvalidCastException if the builder produced a task of another type.
                // ConfigureAwait(false) keeps this method's continuation from posting back to a
                // captured synchronization context.
                return await ((global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.ServerDataWrapperDto>)requestBuilder.BuildRestResultFuncForMethod("GetServersAsync", ______typeParameters)(Client, ______arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.ServerNewsWrapperDto> FetchNewsAsync(global::System.String sort, global::System.Int32 limit, global::System.String status)
            {
                var ______arguments = new object[] { sort, limit, status };
                // limit is an int and is boxed when stored in the object array. It is paired with
                // the Int32 entry at the same position in array 0.
                return await ((global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.ServerNewsWrapperDto>)requestBuilder.BuildRestResultFuncForMethod("FetchNewsAsync", ______typeParameters0)(Client, ______arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.ServerNewsWrapperDto> FetchFeaturedAsync(global::System.String sort, global::System.Int32 limit, global::System.String status, global::System.String type)
            {
                // Four values for the four String, Int32, String, String entries of array 1; type
                // comes last, matching its trailing String.
                var ______arguments = new object[] { sort, limit, status, type };
                return await ((global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.ServerNewsWrapperDto>)requestBuilder.BuildRestResultFuncForMethod("FetchFeaturedAsync", ______typeParameters1)(Client, ______arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.ServerEventsWrapperDto> GetServerEventsAsync()
            {
                // No parameters, so the argument array has zero elements.
                var ______arguments = new object[] {  };
                // Array.Empty stands for the empty parameter list, so the lookup key is the method
                // name with no types.
                return await ((global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.ServerEventsWrapperDto>)requestBuilder.BuildRestResultFuncForMethod("GetServerEventsAsync", global::System.Array.Empty<global::System.Type>())(Client, ______arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.CategoryWrapperDto> FetchCategoryDataAsync()
            {
                var ______arguments = new object[] {  };
                // Same no-argument pattern as GetServerEventsAsync; only the name string and the
                // cast target differ.
                return await ((global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.CategoryWrapperDto>)requestBuilder.BuildRestResultFuncForMethod("FetchCategoryDataAsync", global::System.Array.Empty<global::System.Type>())(Client, ______arguments)).ConfigureAwait(false);
            }
            
            /// <summary>
            /// Explicit interface implementation. A call through an IPrimalCms reference lands here
            /// rather than on the public GetServersAsync above, because the explicit implementation
            /// takes precedence when the interface is mapped. The public one is reached only
            /// through the class type.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.ServerDataWrapperDto> global::TalroRio.Horizon.Infrastructure.PrimalCore.IPrimalCms.GetServersAsync(global::System.String cacheControl)
            {
                var ______arguments = new object[] { cacheControl };
                // Uses array 2 rather than the public method's array 0. Their contents are equal,
                // so both entry points build the same request.
                return await ((global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.ServerDataWrapperDto>)requestBuilder.BuildRestResultFuncForMethod("GetServersAsync", ______typeParameters2)(Client, ______arguments)).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.ServerNewsWrapperDto> global::TalroRio.Horizon.Infrastructure.PrimalCore.IPrimalCms.FetchNewsAsync(global::System.String sort, global::System.Int32 limit, global::System.String status)
            {
                var ______arguments = new object[] { sort, limit, status };
                // Mirrors the public FetchNewsAsync with array 3, which equals array 0.
                return await ((global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.ServerNewsWrapperDto>)requestBuilder.BuildRestResultFuncForMethod("FetchNewsAsync", ______typeParameters3)(Client, ______arguments)).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.ServerNewsWrapperDto> global::TalroRio.Horizon.Infrastructure.PrimalCore.IPrimalCms.FetchFeaturedAsync(global::System.String sort, global::System.Int32 limit, global::System.String status, global::System.String type)
            {
                var ______arguments = new object[] { sort, limit, status, type };
                // Mirrors the public FetchFeaturedAsync with array 4, which equals array 1.
                return await ((global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.ServerNewsWrapperDto>)requestBuilder.BuildRestResultFuncForMethod("FetchFeaturedAsync", ______typeParameters4)(Client, ______arguments)).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.ServerEventsWrapperDto> global::TalroRio.Horizon.Infrastructure.PrimalCore.IPrimalCms.GetServerEventsAsync()
            {
                var ______arguments = new object[] {  };
                // Empty key as in the public GetServerEventsAsync; both bodies pass identical
                // inputs to the builder.
                return await ((global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.ServerEventsWrapperDto>)requestBuilder.BuildRestResultFuncForMethod("GetServerEventsAsync", global::System.Array.Empty<global::System.Type>())(Client, ______arguments)).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.CategoryWrapperDto> global::TalroRio.Horizon.Infrastructure.PrimalCore.IPrimalCms.FetchCategoryDataAsync()
            {
                var ______arguments = new object[] {  };
                // Empty key as in the public FetchCategoryDataAsync; only the cast target
                // separates it from GetServerEventsAsync.
                return await ((global::System.Threading.Tasks.Task<global::TalroRio.Horizon.Infrastructure.DTO.CategoryWrapperDto>)requestBuilder.BuildRestResultFuncForMethod("FetchCategoryDataAsync", global::System.Array.Empty<global::System.Type>())(Client, ______arguments)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Client for IPrimalDownloads, built like the IPrimalCms client: the same constructor
        /// shape, one type array per method body, and the same delegate-and-cast call for every
        /// method.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Reflection.Obfuscation(Exclude = true)]
        [global::TalroRio.Horizon.InfrastructureRefitInternalGenerated.Preserve]
        class TalroRioHorizonInfrastructurePrimalCoreInterfacesIPrimalDownloads : global::TalroRio.Horizon.Infrastructure.PrimalCore.Interfaces.IPrimalDownloads
        {
            
            /// <summary>
            /// Asked again on every call, as in the IPrimalCms client.
            /// </summary>
            readonly IRequestBuilder requestBuilder;
            
            /// <summary>
            /// No argument checks; a null builder only fails when a method is first called.
            /// </summary>
            public TalroRioHorizonInfrastructurePrimalCoreInterfacesIPrimalDownloads(global::System.Net.Http.HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <summary>
            /// Key for GetSoftwareInfoAsync. Its single parameter is a CancellationToken and is
            /// listed like any other parameter type.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };

            /// <summary>
            /// DownloadMelveNexAsync and DownloadPatchAsync have identical parameter types (string,
            /// string, string). They are told apart only by the method name given to
            /// BuildRestResultFuncForMethod, so the names must stay exact.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::System.String), typeof(global::System.String), typeof(global::System.String) };

            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(global::System.String), typeof(global::System.String), typeof(global::System.String) };

            /// <summary>
            /// Array 2 for DownloadClassicPatchAsync has the same two String entries as array 3 for
            /// DownloadLauncherAsync. As with the three-string pair, only the name string tells
            /// these two requests apart.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(global::System.String), typeof(global::System.String) };

            static readonly global::System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(global::System.String), typeof(global::System.String) };

            /// <summary>
            /// Arrays 4 to 8 repeat arrays 0 to 4 in order for the explicit implementations below.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };

            static readonly global::System.Type[] ______typeParameters5 = new global::System.Type[] { typeof(global::System.String), typeof(global::System.String), typeof(global::System.String) };

            static readonly global::System.Type[] ______typeParameters6 = new global::System.Type[] { typeof(global::System.String), typeof(global::System.String), typeof(global::System.String) };

            static readonly global::System.Type[] ______typeParameters7 = new global::System.Type[] { typeof(global::System.String), typeof(global::System.String) };

            static readonly global::System.Type[] ______typeParameters8 = new global::System.Type[] { typeof(global::System.String), typeof(global::System.String) };

            /// <inheritdoc />
            public global::System.Net.Http.HttpClient Client { get; }
            
            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.String> GetSoftwareInfoAsync(global::System.Threading.CancellationToken ct)
            {
                // The token is boxed into the argument array like any other value. Nothing in this
                // method checks or observes it before the request function runs.
                var ______arguments = new object[] { ct };
                return await ((global::System.Threading.Tasks.Task<global::System.String>)requestBuilder.BuildRestResultFuncForMethod("GetSoftwareInfoAsync", ______typeParameters)(Client, ______arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpContent> DownloadMelveNexAsync(global::System.String range, global::System.String gametype, global::System.String clientFileName)
            {
                var ______arguments = new object[] { range, gametype, clientFileName };
                // Returns the HttpContent object rather than a read body. Nothing here reads or
                // disposes it, so that is left to the caller.
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpContent>)requestBuilder.BuildRestResultFuncForMethod("DownloadMelveNexAsync", ______typeParameters0)(Client, ______arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpContent> DownloadPatchAsync(global::System.String range, global::System.String gametype, global::System.String patchId)
            {
                var ______arguments = new object[] { range, gametype, patchId };
                // The third value is patchId where DownloadMelveNexAsync passes clientFileName.
                // The argument arrays have the same shape and differ only in meaning.
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpContent>)requestBuilder.BuildRestResultFuncForMethod("DownloadPatchAsync", ______typeParameters1)(Client, ______arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpContent> DownloadClassicPatchAsync(global::System.String range, global::System.String patchId)
            {
                var ______arguments = new object[] { range, patchId };
                // range and patchId go in that order, matching the two String entries of array 2.
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpContent>)requestBuilder.BuildRestResultFuncForMethod("DownloadClassicPatchAsync", ______typeParameters2)(Client, ______arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.String> GetPatchListHtmlAsync()
            {
                var ______arguments = new object[] {  };
                // The Task<string> cast requires the builder's function to produce a string
                // result. No parsing or checking of that string happens here.
                return await ((global::System.Threading.Tasks.Task<global::System.String>)requestBuilder.BuildRestResultFuncForMethod("GetPatchListHtmlAsync", global::System.Array.Empty<global::System.Type>())(Client, ______arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.String> GetLauncherListHtmlAsync()
            {
                var ______arguments = new object[] {  };
                // Same no-argument string pattern as GetPatchListHtmlAsync, keyed only by its own
                // name.
                return await ((global::System.Threading.Tasks.Task<global::System.String>)requestBuilder.BuildRestResultFuncForMethod("GetLauncherListHtmlAsync", global::System.Array.Empty<global::System.Type>())(Client, ______arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpContent> DownloadLauncherAsync(global::System.String range, global::System.String launcherFileName)
            {
                var ______arguments = new object[] { range, launcherFileName };
                // Uses array 3, whose contents equal array 2 of DownloadClassicPatchAsync. Passing
                // the wrong name string would send these arguments to the other request without
                // any type error.
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpContent>)requestBuilder.BuildRestResultFuncForMethod("DownloadLauncherAsync", ______typeParameters3)(Client, ______arguments)).ConfigureAwait(false);
            }
            
            async global::System.Threading.Tasks.Task<global::System.String> global::TalroRio.Horizon.Infrastructure.PrimalCore.Interfaces.IPrimalDownloads.GetSoftwareInfoAsync(global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { ct };
                // Explicit implementation reached through an IPrimalDownloads reference. Array 4
                // equals array 0, so the key is the same as in the public method.
                return await ((global::System.Threading.Tasks.Task<global::System.String>)requestBuilder.BuildRestResultFuncForMethod("GetSoftwareInfoAsync", ______typeParameters4)(Client, ______arguments)).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpContent> global::TalroRio.Horizon.Infrastructure.PrimalCore.Interfaces.IPrimalDownloads.DownloadMelveNexAsync(global::System.String range, global::System.String gametype, global::System.String clientFileName)
            {
                var ______arguments = new object[] { range, gametype, clientFileName };
                // Array 5 equals array 0's three-string shape. The name string is what routes this
                // to the DownloadMelveNexAsync request.
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpContent>)requestBuilder.BuildRestResultFuncForMethod("DownloadMelveNexAsync", ______typeParameters5)(Client, ______arguments)).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpContent> global::TalroRio.Horizon.Infrastructure.PrimalCore.Interfaces.IPrimalDownloads.DownloadPatchAsync(global::System.String range, global::System.String gametype, global::System.String patchId)
            {
                var ______arguments = new object[] { range, gametype, patchId };
                // Array 6 has the same contents as array 5; only "DownloadPatchAsync" separates
                // this request from the one above.
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpContent>)requestBuilder.BuildRestResultFuncForMethod("DownloadPatchAsync", ______typeParameters6)(Client, ______arguments)).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpContent> global::TalroRio.Horizon.Infrastructure.PrimalCore.Interfaces.IPrimalDownloads.DownloadClassicPatchAsync(global::System.String range, global::System.String patchId)
            {
                var ______arguments = new object[] { range, patchId };
                // Array 7 mirrors array 2 with range then patchId.
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpContent>)requestBuilder.BuildRestResultFuncForMethod("DownloadClassicPatchAsync", ______typeParameters7)(Client, ______arguments)).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::System.String> global::TalroRio.Horizon.Infrastructure.PrimalCore.Interfaces.IPrimalDownloads.GetPatchListHtmlAsync()
            {
                var ______arguments = new object[] {  };
                // Empty key, identical to the public GetPatchListHtmlAsync body.
                return await ((global::System.Threading.Tasks.Task<global::System.String>)requestBuilder.BuildRestResultFuncForMethod("GetPatchListHtmlAsync", global::System.Array.Empty<global::System.Type>())(Client, ______arguments)).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::System.String> global::TalroRio.Horizon.Infrastructure.PrimalCore.Interfaces.IPrimalDownloads.GetLauncherListHtmlAsync()
            {
                var ______arguments = new object[] {  };
                // Empty key, identical to the public GetLauncherListHtmlAsync body.
                return await ((global::System.Threading.Tasks.Task<global::System.String>)requestBuilder.BuildRestResultFuncForMethod("GetLauncherListHtmlAsync", global::System.Array.Empty<global::System.Type>())(Client, ______arguments)).ConfigureAwait(false);
            }

            async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpContent> global::TalroRio.Horizon.Infrastructure.PrimalCore.Interfaces.IPrimalDownloads.DownloadLauncherAsync(global::System.String range, global::System.String launcherFileName)
            {
                var ______arguments = new object[] { range, launcherFileName };
                // Array 8 mirrors array 3. As in every body here, the returned HttpContent is
                // passed straight back to the caller.
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpContent>)requestBuilder.BuildRestResultFuncForMethod("DownloadLauncherAsync", ______typeParameters8)(Client, ______arguments)).ConfigureAwait(false);
            }
        }
    }
}
#pragma warning restore 1591

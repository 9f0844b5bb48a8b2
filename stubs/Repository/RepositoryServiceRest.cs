// Stand-in for the Jazz SDK's com.ibm.team.repository.service.rest (the REST services of a repository, reached through proxies).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using com.ibm.team.repository.common;
using com.ibm.team.repository.service.rest.internalimpl;

namespace com.ibm.team.repository.service.rest {

    /// <summary>
    /// The service interfaces of one repository. Each is a transparent proxy that calls the method of the same
    /// name and parameter types on the first service object of the repository stand-in (RepositoryStandIn.Services)
    /// that has it.
    /// </summary>
    public class ServiceInterfaceManager {
        public ServiceInterfaceManager(string repositoryUrl) {
            RepositoryUrl = repositoryUrl;
        }

        public string RepositoryUrl { get; private set; }

        public T GetModeledRestServiceInterface<T>() {
            return RepositoryServiceProxy.Create<T>(RepositoryUrl);
        }

        public T GetRemoteContentRestServiceInterface<T>() {
            return RepositoryServiceProxy.Create<T>(RepositoryUrl);
        }

        public IGenericWebService GetGenericContentInterface() {
            return RepositoryServiceProxy.Create<IGenericWebService>(RepositoryUrl);
        }
    }
}

namespace com.ibm.team.repository.service.rest.internalimpl {

    public class RepositoryRestServiceProxy {
        private static readonly RepositoryRestServiceProxy instance = new RepositoryRestServiceProxy();
        private readonly Dictionary<string, ServiceInterfaceManager> managers =
            new Dictionary<string, ServiceInterfaceManager>(StringComparer.OrdinalIgnoreCase);

        public static RepositoryRestServiceProxy DefaultInstance {
            get { return instance; }
        }

        public ServiceInterfaceManager GetServiceInterfaceManagerForRepository(ITeamRepository repository) {
            string url = repository.ConnectionInfo.RepositoryURI;
            lock (managers) {
                ServiceInterfaceManager manager;
                if (!managers.TryGetValue(url, out manager)) {
                    manager = new ServiceInterfaceManager(url);
                    managers[url] = manager;
                }
                return manager;
            }
        }
    }

    /// <summary>Dispatches the calls on a service interface to the service objects of the repository stand-in.</summary>
    internal class RepositoryServiceProxy : RealProxy {
        private readonly string repositoryUrl;

        private RepositoryServiceProxy(Type serviceInterface, string repositoryUrl) : base(serviceInterface) {
            this.repositoryUrl = repositoryUrl;
        }

        public static T Create<T>(string repositoryUrl) {
            return (T)new RepositoryServiceProxy(typeof(T), repositoryUrl).GetTransparentProxy();
        }

        /// <summary>
        /// In this stub, each call is answered in process: reflection finds a matching public
        /// method on one of the objects in RepositoryStandIn.Services and invokes it. No request
        /// goes over the network, unlike the Jazz client's REST service interfaces, which send
        /// their calls to the repository server over HTTP.
        /// </summary>
        public override IMessage Invoke(IMessage msg) {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            try {
                RepositoryStandIn repository = RepositoryStandIn.Find(repositoryUrl);
                if (repository == null) {
                    throw new TeamRepositoryException(String.Format("No repository is at {0}.", repositoryUrl));
                }
                Type[] parameterTypes = ((MethodInfo)call.MethodBase).GetParameters().Select(p => p.ParameterType).ToArray();
                object[] services;
                lock (repository) {
                    services = repository.Services.ToArray();
                }
                foreach (object service in services) {
                    MethodInfo method = service.GetType().GetMethod(call.MethodName, BindingFlags.Public | BindingFlags.Instance, null, parameterTypes, null);
                    if (method != null) {
                        object result;
                        try {
                            result = method.Invoke(service, call.Args);
                        } catch (TargetInvocationException e) {
                            return new ReturnMessage(e.InnerException, call);
                        }
                        return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                    }
                }
                throw new TeamRepositoryException(String.Format("The repository at {0} does not provide {1}.{2}.",
                    repositoryUrl, call.MethodBase.DeclaringType.FullName, call.MethodName));
            } catch (Exception e) {
                return new ReturnMessage(e, call);
            }
        }
    }
}

/*
 * Adds the performance feature to the context by binding a PerformanceModel and registering a
 * PerformanceService built from the parameter library given to the constructor. No controllers are
 * bound and no start events are sent.
 */
using UnityEngine;
using ZalriRo.Service;
using ZalriRo.Model;
using ZalriRo.Type;
using Ownion;
using Ownion.Type;
using Ownion.Context;
using Ownion.EventDispatcher;
using Ownion.Model;
using Ownion.Mediator;
using Ownion.Controller;
using Ownion.Service;

namespace ZalriRo.Context
{
    public class PerfExtension : AbstractContextExtension
    {
        PerformanceParameterLibrary _library = null;

        public PerfExtension (PerformanceParameterLibrary library)
            : base()
        {
            _library = library;
        }

        public override void BindExtensionControllers ()
        {
        }
        public override void BindExtensionModels ()
        {
                BindModel<PerformanceModel>();
        }

        public override void BindExtensionServices ()
        {
                // The library may be null; the service then adds no tuning properties but still
                // measures frame rate and builds the resolution list.
                RegisterService(new PerformanceService(_library ));
        }

        public override void DispatchStartEvents (Dispatcher dispatcher)
		{
		}
	}
}

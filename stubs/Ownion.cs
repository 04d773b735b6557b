// Stand-in for the Ownion app framework, which can't be had here: a small working context that
// binds models, registers and runs services and timers, and hands models to mediators.
using System.Collections.Generic;
using Signal;
using UnityEngine;
using Ownion.Context;
using Ownion.EventDispatcher;
using Ownion.Mediator;
using Ownion.Model;
using Ownion.Service;
using Ownion.Type;

namespace Ownion
{
    /// <summary>
    /// Ticks once delay seconds of the clock have run while it is started and not paused, and
    /// again every delay when it repeats. The context advances the running timers each frame.
    /// </summary>
    public class Timer
    {
        static List<Timer> _running = new List<Timer>();

        float _delay;
        bool _repeat;
        float _elapsed = 0f;
        float _last = 0f;
        bool _paused = false;
        Signal<Timer> _ticked = new Signal<Timer>();

        public Timer(float delay, bool repeat)
        {
            _delay = delay;
            _repeat = repeat;
        }

        public Signal<Timer> ticked
        {
            get { return _ticked; }
        }

        public void Start()
        {
            _elapsed = 0f;
            _last = Time.realtimeSinceStartup;
            _paused = false;
            if (!_running.Contains(this))
                _running.Add(this);
        }

        public void Stop()
        {
            _running.Remove(this);
        }

        public void Pause()
        {
            _paused = true;
        }

        public void Resume()
        {
            if (_paused)
                _last = Time.realtimeSinceStartup;
            _paused = false;
        }

        public void Dispose()
        {
            Stop();
            _ticked.Dispose();
        }

        internal static void AdvanceRunning()
        {
            foreach (Timer timer in _running.ToArray())
                timer.Advance();
        }

        void Advance()
        {
            if (_paused)
                return;
            _elapsed += Time.realtimeSinceStartup - _last;
            _last = Time.realtimeSinceStartup;
            while (_elapsed >= _delay && _running.Contains(this) && !_paused)
            {
                _elapsed -= _delay;
                if (!_repeat)
                    Stop();
                _ticked.Execute(this);
            }
        }
    }

    /// <summary>
    /// The application context: runs its extensions' bindings, starts the services, updates them
    /// each frame and passes pause, resume, stop and destroy on.
    /// </summary>
    public class MainContext
    {
        List<AbstractContextExtension> _extensions = new List<AbstractContextExtension>();
        Dictionary<System.Type, AbstractStateModel> _models = new Dictionary<System.Type, AbstractStateModel>();
        List<AbstractService> _services = new List<AbstractService>();
        Dispatcher _dispatcher = new Dispatcher();

        public void AddExtension(AbstractContextExtension extension)
        {
            extension.context = this;
            _extensions.Add(extension);
        }

        public void Start()
        {
            foreach (AbstractContextExtension extension in _extensions)
            {
                extension.BindExtensionModels();
                extension.BindExtensionControllers();
                extension.BindExtensionServices();
            }
            foreach (AbstractService service in _services)
                service.Start();
            foreach (AbstractContextExtension extension in _extensions)
                extension.DispatchStartEvents(_dispatcher);
        }

        /// <summary>
        /// One frame: the running timers first, then each service that asks to be updated.
        /// </summary>
        public void Update()
        {
            Timer.AdvanceRunning();
            foreach (AbstractService service in _services)
            {
                if (service.updateMode == ServiceUpdateMode.UPDATE_USING_SERVICEMANAGER)
                    service.Update();
            }
        }

        public void Pause()
        {
            foreach (AbstractService service in _services)
                service.Paused();
        }

        public void Resume()
        {
            foreach (AbstractService service in _services)
                service.Resumed();
        }

        public void Stop()
        {
            foreach (AbstractService service in _services)
                service.Stop();
        }

        public void Destroy()
        {
            foreach (AbstractService service in _services)
                service.Destroy();
            foreach (AbstractStateModel model in _models.Values)
                model.Destroy();
        }

        public void RegisterMediator(AbstractMediator mediator)
        {
            mediator.context = this;
            mediator.Initialize();
        }

        internal void BindModel<T>() where T : AbstractStateModel, new()
        {
            if (!_models.ContainsKey(typeof(T)))
                _models[typeof(T)] = new T();
        }

        internal void RegisterService(AbstractService service)
        {
            service.context = this;
            _services.Add(service);
        }

        internal bool ModelExists<T>() where T : AbstractStateModel
        {
            return _models.ContainsKey(typeof(T));
        }

        public T GetModel<T>() where T : AbstractStateModel
        {
            AbstractStateModel model;
            _models.TryGetValue(typeof(T), out model);
            return (T)model;
        }
    }
}

namespace Ownion.Type
{
    public enum ModelState { NOT_READY, READY_TO_USE }

    public enum ServiceUpdateMode { NO_UPDATE, UPDATE_USING_SERVICEMANAGER }
}

namespace Ownion.EventDispatcher
{
    public class Dispatcher
    {
    }
}

namespace Ownion.Controller
{
    // src/ names this namespace in a using only; a namespace exists in an assembly through a type.
    internal static class NamespacePlaceholder { }
}

namespace Ownion.Model
{
    public abstract class AbstractStateModel
    {
        public ModelState state = ModelState.NOT_READY;

        public virtual void Reset()
        {
            state = ModelState.NOT_READY;
        }

        public virtual void Destroy()
        {
        }
    }
}

namespace Ownion.Service
{
    public abstract class AbstractService
    {
        internal MainContext context = null;
        internal ServiceUpdateMode updateMode = ServiceUpdateMode.UPDATE_USING_SERVICEMANAGER;

        protected T GetModel<T>() where T : AbstractStateModel
        {
            return context.GetModel<T>();
        }

        protected void ChangeUpdateMode(ServiceUpdateMode mode)
        {
            updateMode = mode;
        }

        public virtual void Start() { }
        public virtual void Update() { }
        public virtual void Stop() { }
        public virtual void Resumed() { }
        public virtual void Paused() { }
        public virtual void Destroy() { }
    }
}

namespace Ownion.Mediator
{
    public abstract class AbstractMediator
    {
        internal MainContext context = null;

        public virtual void Initialize() { }

        protected bool ModelExists<T>() where T : AbstractStateModel
        {
            return context.ModelExists<T>();
        }

        protected T GetModel<T>() where T : AbstractStateModel
        {
            return context.GetModel<T>();
        }
    }
}

namespace Ownion.Context
{
    public abstract class AbstractContextExtension
    {
        internal MainContext context = null;

        public abstract void BindExtensionControllers();
        public abstract void BindExtensionModels();
        public abstract void BindExtensionServices();
        public abstract void DispatchStartEvents(Dispatcher dispatcher);

        protected void BindModel<T>() where T : AbstractStateModel, new()
        {
            context.BindModel<T>();
        }

        protected void RegisterService(AbstractService service)
        {
            context.RegisterService(service);
        }
    }
}

/*
 * Navigation contract for presenting, pushing and popping components and modals and for
 * dispatching resume; the pop calls report a bool.
 */
using System.Threading.Tasks;

namespace VueSharp
{
    public interface Router
    {
        /// <summary>
        /// Callers must give all three type arguments, matching those of the component's
        /// RoutableComponent.
        /// </summary>
        Task<TResult> PresentComponent<TComponent, TState, TResult>(TState input) where TComponent : RoutableComponent<TState, TResult>;
        Task UnpresentRootComponent();
        Task<TResult> PushFullScreenComponent<TComponent, TState, TResult>(TState input) where TComponent : RoutableComponent<TState, TResult>;
        Task<bool> PopComponent<TComponent>(bool animated = true) where TComponent : Component;
        Task<bool> PopToComponent<TComponent>() where TComponent : Component;
        Task<bool> PopModalComponent();
        Task DispatchResume();
        Task<bool> MakeRoomForDeeplinker();
    }

}

/*
 * Factory contract for creating components by generic type, Type or type name, creating
 * subcomponents, and disposing of components.
 */
using System;

namespace VueSharp
{
    public interface ComponentFactory
    {
        C CreateComponent<C>() where C : Component;
        SC CreateSubcomponent<SC>() where SC: Subcomponent;
        Component CreateComponent(Type componentType);
        Component CreateComponent(string componentTypeName);
        void DisposeComponent(Component component);
    }

}

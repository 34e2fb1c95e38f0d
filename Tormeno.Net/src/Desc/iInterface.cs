/*
 * Device interface that holds properties, methods, events, defines and types in named selectors.
 * It can pass these to an iInterfaceBuilder and finds an element by URB command and element id. It
 * takes late-binding requests as actions and has a lateBinding call that receives a device.
 */
using Tormeno.UDDB;
using System;
using Tormeno.Net.Pkt;

namespace Tormeno.Net.Desc
{
    public interface iInterface : iEntity, iExceptionLogger<Exception>
    {

        int VID { get; }
        bool SpecificInterface { get; }

        /// <summary>
        /// These add overloads take the concrete Property, Method, Event and Define classes, while
        /// the selectors and iInterfaceBuilder use the interfaces; types go in as iType in both.
        /// </summary>
        void add(Property v);
        void add(Method v);
        void add(Event v);
        void add(Define v);
        void add(iType v);
        
        iNamedSelector<iProperty> Properties { get; }
        iNamedSelector<iMethod> Methods { get; }
        iNamedSelector<iEvent> Events { get; }
        iNamedSelector<iDefine> Defines { get; }
        iNamedSelector<iType> Types { get; }

        /// <summary>
        /// The builder's five add methods cover the same five kinds that the selectors hold.
        /// </summary>
        void instantiate(iInterfaceBuilder fact);

        iElement getElement(eURBCommand cmd, int eid);

        void lateBinding(iDevice dev);
        /// <summary>
        /// Each binder action receives an iDevice and an iInterface.
        /// </summary>
        void addLateBindingRequest(Action<iDevice, iInterface> binder);
    }

    public interface iInterfaceBuilder
    {
        void addProperty(iProperty m);
        void addMethod(iMethod m);
        void addEvent(iEvent m);
        void addDefine(iDefine m);
        void addType(iType t);
    }

}

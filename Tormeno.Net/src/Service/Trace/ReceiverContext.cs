/*
 * Gives the decoder factories that create a blank field object for each option value of the five
 * message parts, so Encoder.decode can load whichever kind of field the option word names. The
 * constructor registers every kind of field it knows about.
 */
using System;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.Libs;
using Tormeno.Net.Service.Trace.Entities;

namespace Tormeno.Net.Service.Trace
{
    public class ReceiverContext : iReceiverContext
    {
        public iUnionFactory<eSubjectOption> Subject { get; }
        public iUnionFactory<eNamespaceOption> Namespace { get; }
        public iUnionFactory<eUserStatus> User { get; }
        public iUnionFactory<eActionOption> Action { get; }
        public iUnionFactory<eObjectOption> Object { get; }
        /// <summary>
        /// The factory reads this property each time it creates a global action field, not when it
        /// is registered, so it can be set after construction and still reach actions decoded
        /// later.
        /// </summary>
        public GlobalActionLibrary GlobalActionLibrary { get;set; }

        public ReceiverContext()
        {
            Subject = new UnionFactory<eSubjectOption>();
            Namespace = new UnionFactory<eNamespaceOption>();
            User = new UnionFactory<eUserStatus>();
            Action = new UnionFactory<eActionOption>();
            Object = new UnionFactory<eObjectOption>();
            installAllKnowFieldFactory();
        }

        void installAllKnowFieldFactory()
        {
            // Empty options map to one shared EmptyField instance, while every other option gets a
            // new field object on each call for loading into.
            Subject.registerFactory(eSubjectOption.Empty, () => EmptyField<eSubjectOption>.Instance);
            Subject.registerFactory(eSubjectOption.DeviceIdentity, () => new SubjectField());

            Namespace.registerFactory(eNamespaceOption.Empty, () => EmptyField<eNamespaceOption>.Instance);
            Namespace.registerFactory(eNamespaceOption.String, () => new StringNamespaceField());

            // An unknown user status decodes as an empty field.
            User.registerFactory(eUserStatus.Unknown, () => EmptyField<eUserStatus>.Instance);
            User.registerFactory(eUserStatus.System, () => new SystemUserField());
            User.registerFactory(eUserStatus.Anonimous, () => new AnonUserField());
            User.registerFactory(eUserStatus.LocalUser, () => new LocalUserField());

            Action.registerFactory(eActionOption.Empty, () => EmptyField<eActionOption>.Instance);
            Action.registerFactory(eActionOption.GlobalAction, () => new GlobalActionField(GlobalActionLibrary));

            Object.registerFactory(eObjectOption.Empty, () => EmptyField<eObjectOption>.Instance);
            Object.registerFactory(eObjectOption.TraceObject, () => new ObjectField());
        }
    }
}

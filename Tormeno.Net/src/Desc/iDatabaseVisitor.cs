/*
 * Visitor over device descriptions. It has begin and complete calls and one visit overload for
 * each entity kind; only the overloads for devices and interfaces return a bool.
 */
namespace Tormeno.Net.Desc
{
    public interface iDatabaseVisitor
    {
        void begin();
        bool visit(iDevice dev);
        bool visit(iInterface ifc);
        void visit(iMethod mtd);
        void visit(iProperty prop);
        void visit(iEvent eve);
        void visit(iType t);
        void visit(iDefine t);
        void complete();
    }
}

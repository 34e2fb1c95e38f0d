using Tormeno.Net.Libs;
using System;

namespace Tormeno.Net.Service.Infra {
    /// <summary>
    /// Группа устройства(папка) в инфраструктурном дереве. Объект содержит в себе
    /// другие папки или элементы инфраструктуры.
    /// Группа устройств всегда на первом уровнее и создается автоматически
    /// если появляется новая причина для этого.
    /// </summary>
    public class Group : InfraNode {
        /// <summary>
        /// Groups are never instances, so they can be used as intermediate folders in
        /// createFolders.
        /// </summary>
        public Group(Log.iLogNode log) : base(log, null) {
            this.Glyph = Infrastructure.DefaultGroupGlyph;
        }

        /// <summary>
        /// Если сюда выставить предикат то добавление в эту группу будет
        /// разрешено автоматически.
        /// </summary>
        public Func<iRemoteDevice, bool> AddToGroupPredicate { get; set; }
        /// <summary>
        /// Если поле true то это экземпляр. В дороге может быть истина или ложь
        /// </summary>
        public override bool isInstance { get { return false; } }

        public override InfraNode sieve(iRemoteDevice dev) {
            // Children are tried in order, and the first node that accepts the device keeps it.
            for (var n = this.Child; n!=null; n = n.Next) {
                var r = n.Value.sieve(dev);
                if (r != null) return r;
            }
            //потомство исчерпалось, наверное никто не подошел - пробуем
            //создать новый элемент в этой группе
            if (AddToGroupPredicate!=null && AddToGroupPredicate(dev)) {
                var r = new Instance(this.Logger);
                this.addLast(r);     //добавляем элемент в блок
                r.Device = dev;                 //связываем
                return r;
            }
            return null;        //элемент не найден
        }

        public override void tick(int dt) {
            {
                var n = this.Child;
                while (n != null) {
                    // The next node is saved before tick, because a child may drop itself and
                    // detach during its own tick.
                    var nn = n.Next;
                    n.Value.tick(dt);
                    n = nn;
                }
            }
            // A group with a positive DropTimeout removes itself once it is empty; -1 keeps it
            // permanently.
            if (DropTimeout > 0 && Child == null) this.drop();
        }
        public override void inspect(iInfraObserver obs) {
            if (!obs.group(this)) return;
            for (var n = this.Child; n != null; n = n.Next) {
                n.Value.inspect(obs);
            }
            obs.close();
        }

        public override void drop() {
            // Children are dropped first, then Droped is bubbled while the group is still
            // attached, so the parents receive the event.
            dropChild();
            this.bubbling(this, eInfraNodeEventID.Droped, null);
            this.dettach();
        }
        public override void free() {
            for (var n = this.Child; n != null; n = n.Next) {
                n.Value.free();
            }
        }

        /// <summary>
        /// Правила переразбора группы.
        /// Переразбор вызывается когда группа perhost с некоторым своим символом добавляется в инфраструктуру.
        /// Это означает что при добавлении символа возможно необходимо разобрать все символы до него какие
        /// подошли новому предикату. Для этого просматриваются все символы(кроме перекрывающих)
        /// на совпадения с каждым символом.
        /// </summary>
        public void resieve(InfraNode dest) {
            // Only the siblings after this group are rescanned. An instance whose device the
            // destination accepts is unbound here.
            for (var node = this.Next; node != null; node = node.Next) {
                node.walk(n => {
                    var inst = n as Instance;
                    if (inst == null) return true;
                    if (inst.Device == null) return true;
                    var r = dest.sieve(inst.Device);
                    if (r == null) return true;
                    inst.Device = null;
                    return true;
                });
            }
        }

        public Group createFolders(string[] path,int start_index, int count = -1, Func<Log.iLogNode,Group> factory = null) {
            InfraNode n = this;
            // A negative count means the path is used up to its last element.
            if (count < 0) count = path.Length - start_index;
            for (int i = start_index; i < start_index + count; i++) {
                InfraNode sn = n.getChild(path[i]);
                if (sn == null) {
                    sn = factory == null ? new Group(Logger) : factory(Logger);
                    sn.Name = path[i];
                    n.add(sn);
                } else if (sn.isInstance) throw new Exception("Не могу создать группу с именем '" + path[i] + "' так как уже существует элемент с таким именем");
                n = sn;
            }
            // Returns null when the last node is not a Group.
            return n as Group;
        }
    }
}

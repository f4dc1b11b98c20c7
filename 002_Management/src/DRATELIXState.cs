/*
 * Base for history entries holding a kind and position; subclasses reapply via TurnToState and
 * revert via GoBack.
 */
using System.Windows.Controls;

namespace Management
{
    public abstract class DRATELIXState
    {
        public enum TYPE { XYFILP, PASTEORNEW, DELETEORCUT, COMMON,SELECT ,PAINT,RetangleMove}
        public TYPE type;
        public int position;
        public abstract int TurnToState();
        public abstract int GoBack();
    }
}

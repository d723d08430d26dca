// Stand-in for Heavy-Duty Inspector's HideConditional, an editor-only hint that hides a field
// depending on another field. It does nothing at run time.
using UnityEngine;

namespace HeavyDutyInspector
{
    public class HideConditionalAttribute : PropertyAttribute
    {
        public HideConditionalAttribute(string conditionMemberName, int value) { }

        public HideConditionalAttribute(string conditionMemberName, bool value) { }
    }
}

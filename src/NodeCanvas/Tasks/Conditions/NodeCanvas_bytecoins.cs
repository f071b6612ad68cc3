/*
 * Two NodeCanvas conditions compare a game value against a blackboard parameter using the chosen
 * comparison. One reads the balance from the WalletApp singleton. The other reads the relationship
 * value from the ContactActor component on an assigned object. Each returns false when the
 * singleton or the component is missing.
 */
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Tasks.Conditions
{
    [Category("✫ ORION")]
    public class CheckBytecoins : NodeCanvas.Framework.ConditionTask
    {
        [RequiredField]
        public CompareMethod checkType = CompareMethod.EqualTo;
        public BBParameter<int> value;
        protected override string info
        {
            get { return string.Format("Check Bytecoins {0}{1}", OperationTools.GetCompareString(checkType), value); }
        }
        protected override bool OnCheck()
        {
            // Unity's object truth test short-circuits here, so GetBalance is never called when no
            // wallet instance exists or it was destroyed.
            return WalletApp.instance && OperationTools.Compare(WalletApp.instance.GetBalance(), value.value, checkType);
        }
    }

    [Category("✫ ORION")]
    public class CheckRelationship : NodeCanvas.Framework.ConditionTask
    {
        [RequiredField]
        public BBParameter<GameObject> contactActor;
        [RequiredField]
        public CompareMethod checkType = CompareMethod.EqualTo;
        public BBParameter<float> value;
        protected override string info
        {
            get { return string.Format("Check relationship {0}{1}", OperationTools.GetCompareString(checkType), value); }
        }
        protected override bool OnCheck()
        {
            var contact = contactActor.value.GetComponent<ContactActor>();
            // Passes a 0.001 tolerance to the float comparison, unlike the integer balance check,
            // which takes no tolerance argument.
            return contact && OperationTools.Compare(contact.relationship, value.value, checkType, 0.001f);
        }
    }
}

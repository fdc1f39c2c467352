using System;
using RENLAVO.SysDev.Architecture;
using RENLAVO.SysDev.Scope.ScopeInterface;

namespace RENLAVO.SysDev.Scope.System
{
    /// <summary>
    /// Evaluates the conditions of one scope trigger on the current values of their device parameters.
    /// The selected conditions are combined in order, each with the next one through its LinkWithNextCondition ("And" / "Or").
    /// Edge conditions compare the value with the one read at the previous evaluation.
    /// </summary>
    internal class ScopeTriggerEvaluator
    {
        #region Attributes

        private readonly SystemDeviceBrick systemDevice;

        /// <summary>
        /// Value of each condition's parameter at the previous evaluation (NaN when unknown)
        /// </summary>
        private readonly double[] lastValues = new double[ScopeConstants.TRIGGER_CONDITION_NUMBER];

        #endregion

        #region constructor

        /// <summary>
        /// Creates the evaluator
        /// </summary>
        /// <param name="systemDevice">The system device whose topology holds the parameters</param>
        internal ScopeTriggerEvaluator(SystemDeviceBrick systemDevice)
        {
            this.systemDevice = systemDevice;
            Reset(null, null);
        }

        #endregion

        #region static methods

        /// <summary>
        /// Gives the start or stop trigger of the selected scope and triggers display
        /// </summary>
        /// <param name="scopeInterfaceAttrs">The scope interface attributes</param>
        /// <param name="triggerId">ScopeConstants.TRIGGER_START_ID or ScopeConstants.TRIGGER_STOP_ID</param>
        /// <returns>The trigger attributes, null if unknown</returns>
        internal static ScopeTriggerAttributes GetTrigger(ScopeInterfaceAttributes scopeInterfaceAttrs, int triggerId)
        {
            ScopeTriggersSubConfigAttributes triggers = scopeInterfaceAttrs.SelectedTriggersSubConfig;
            return (triggers != null) ? triggers.ScopeTriggersArray[triggerId - 1] : null;
        }

        /// <summary>
        /// Tells whether a trigger has at least one selected condition
        /// </summary>
        internal static bool HasSelectedConditions(ScopeTriggerAttributes trigger)
        {
            if (trigger != null)
            {
                foreach (TriggerConditionAttributes condition in trigger.TriggerConditionsAttrs)
                {
                    if (condition != null && SystemScopeTools.IsTrue(condition.SelectedAttr))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Marks every selected condition of a trigger as triggered
        /// </summary>
        internal static void MarkSelectedConditionsTriggered(object sender, ScopeTriggerAttributes trigger)
        {
            if (trigger != null)
            {
                foreach (TriggerConditionAttributes condition in trigger.TriggerConditionsAttrs)
                {
                    if (condition != null && SystemScopeTools.IsTrue(condition.SelectedAttr))
                    {
                        SystemScopeTools.SetBoolean(sender, condition.TriggeredAttr, true);
                    }
                }
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Forgets the previous values and clears the Triggered flag of the trigger's conditions
        /// </summary>
        internal void Reset(object sender, ScopeTriggerAttributes trigger)
        {
            for (int i = 0; i < lastValues.Length; i++)
            {
                lastValues[i] = double.NaN;
            }
            if (trigger != null)
            {
                foreach (TriggerConditionAttributes condition in trigger.TriggerConditionsAttrs)
                {
                    if (condition != null)
                    {
                        SystemScopeTools.SetBoolean(sender, condition.TriggeredAttr, false);
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates the selected conditions of the trigger; the conditions found true are marked triggered
        /// </summary>
        /// <returns>True if the trigger fires (false when no condition is selected)</returns>
        internal bool Evaluate(object sender, ScopeTriggerAttributes trigger)
        {
            bool fired = false;
            bool first = true;
            string link = ScopeConstants.TRIGGER_CONDITION_AND;

            if (trigger == null)
            {
                return false;
            }

            for (int i = 0; i < ScopeConstants.TRIGGER_CONDITION_NUMBER; i++)
            {
                TriggerConditionAttributes condition = trigger.TriggerConditionsAttrs[i];
                if (condition == null || !SystemScopeTools.IsTrue(condition.SelectedAttr))
                {
                    continue;
                }

                bool conditionTrue = EvaluateCondition(i, condition);
                if (conditionTrue)
                {
                    SystemScopeTools.SetBoolean(sender, condition.TriggeredAttr, true);
                }

                if (first)
                {
                    fired = conditionTrue;
                    first = false;
                }
                else if (string.Equals(link, ScopeConstants.TRIGGER_CONDITION_OR, StringComparison.OrdinalIgnoreCase))
                {
                    fired = fired || conditionTrue;
                }
                else
                {
                    fired = fired && conditionTrue;
                }
                link = SystemScopeTools.GetString(condition.LinkWithNextConditionAttr);
            }

            return fired;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Evaluates one condition on the current value of its parameter
        /// </summary>
        private bool EvaluateCondition(int index, TriggerConditionAttributes condition)
        {
            double value;
            if (!SystemScopeTools.TryReadDeviceValue(systemDevice, SystemScopeTools.GetString(condition.ParameterDeviceName),
                                                     SystemScopeTools.GetString(condition.ParameterPath), out value))
            {
                lastValues[index] = double.NaN;
                return false;
            }

            double lastValue = lastValues[index];
            lastValues[index] = value;

            double value1;
            double value2;
            SystemScopeTools.TryParseNumber(SystemScopeTools.GetString(condition.Value1Attr), out value1);
            SystemScopeTools.TryParseNumber(SystemScopeTools.GetString(condition.Value2Attr), out value2);

            bool result = false;
            switch (SystemScopeTools.GetString(condition.TypeAttr))
            {
                case ScopeConstants.TRIGGERS_TYPE_GROWING_EDGE:
                    result = GrowingEdgeHappened(value, lastValue, value1);
                    break;
                case ScopeConstants.TRIGGERS_TYPE_FALLING_EDGE:
                    result = FallingEdgeHappened(value, lastValue, value1);
                    break;
                case ScopeConstants.TRIGGERS_TYPE_FALLING_GROWING_EDGE:
                    result = FallingEdgeHappened(value, lastValue, value1) || GrowingEdgeHappened(value, lastValue, value1);
                    break;
                case ScopeConstants.TRIGGERS_TYPE_WINDOWS_IN:
                    result = value >= Math.Min(value1, value2) && value <= Math.Max(value1, value2);
                    break;
                case ScopeConstants.TRIGGERS_TYPE_WINDOWS_OUT:
                    result = value < Math.Min(value1, value2) || value > Math.Max(value1, value2);
                    break;
                case ScopeConstants.TRIGGERS_TYPE_BINART_AND:
                    result = !double.IsNaN(value1) && value1 != 0.0 &&
                             (((long)value & (long)value1) == (long)value1);
                    break;
                case ScopeConstants.TRIGGERS_TYPE_BINART_OR:
                    result = !double.IsNaN(value1) && (((long)value & (long)value1) != 0);
                    break;
            }
            return result;
        }

        /// <summary>
        /// The value went down through the level since the previous evaluation
        /// </summary>
        private static bool FallingEdgeHappened(double currentValue, double lastValue, double triggerLevelValue)
        {
            return (lastValue > triggerLevelValue) && (currentValue < lastValue) && (currentValue <= triggerLevelValue);
        }

        /// <summary>
        /// The value went up through the level since the previous evaluation
        /// </summary>
        private static bool GrowingEdgeHappened(double currentValue, double lastValue, double triggerLevelValue)
        {
            return (lastValue < triggerLevelValue) && (currentValue > lastValue) && (currentValue >= triggerLevelValue);
        }

        #endregion
    }
}

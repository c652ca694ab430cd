/*
 * Holds a list of user action decisions that starts empty; the lookup returns the first decision
 * whose invokerId matches, or null.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UserInputData
{
    public List<ContractUserActionInput> decisions;

    public UserInputData()
    {
        decisions = new List<ContractUserActionInput>();
    }

    public ContractUserActionInput GetDecisionByAttackerName(string attacker)
    {
        for(int a = 0; a < decisions.Count; a++)
        {
            if(decisions[a].invokerId == attacker)
            {
                return decisions[a];
            }
        }
        return null;
    }

}

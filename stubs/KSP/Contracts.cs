// Stand-in for the game's contract system: the host sets contracts up and moves their state.
using System;
using System.Collections.Generic;

namespace Contracts
{
    public class Agent
    {
        public string Name;
    }

    public class Contract
    {
        public enum State { Offered, Active, Cancelled, Withdrawn, Completed, Failed }

        public Guid ContractGuid = Guid.NewGuid();
        public State ContractState = State.Offered;
        public Agent Agent;
        public string Title, Synopsys;
        public double FundsAdvance, FundsCompletion, ScienceCompletion, ReputationCompletion, DateDeadline;

        /// <summary>
        /// Only the state changes here, whereas in the game cancelling also charges the contract's
        /// penalties.
        /// </summary>
        public void Cancel() { ContractState = State.Cancelled; }
        public void Withdraw() { ContractState = State.Withdrawn; }
    }

    public class ContractSystem
    {
        public static ContractSystem Instance;
        public readonly List<Contract> Contracts = new List<Contract>();
    }
}

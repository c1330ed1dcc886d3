// The CalriVik.Alchemy namespace that NautilidAIBehaviours, AntiCollisionAgent, AdjustEnergyUI and LoadBattleScene
// import. None of them uses a type from it, so it is declared here without members.
namespace CalriVik.Alchemy
{
}

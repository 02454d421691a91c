// Part of the game stand-in: Sims3.Gameplay.TuningValues.
namespace Sims3.Gameplay.TuningValues
{
    public static class TraitTuning
    {
        public static float AmbitiousTraitAnxietyDays = 3f;
        public static float MeditativeTranceSleepEnergyGainMultiplier = 1.5f;
        public static float HagglerSalePercentAdd = 10f;
        public static float BookshopBargainerSalePercentAdd = 20f;
        public static float ComputerWhizTraitGamesFunMultiplier = 2f;
        public static float WorkaholicTraitHomeworkFunPerHour = 30f;
        public static float SlobTraitChanceToLeavePuddle = 0.25f;
        public static float CouchPotatoMoodForWorkOut = 50f;
        public static float AthleticTraitSimFatigueMultiplier = 0.5f;
        public static float NightOwlFunModifier = 0.5f;
        public static float BornSalesmanQualityMinimumThresholdForPositiveFeedback = 7f;
        public static float BornSalesmanQualityMinimumChanceOfPositiveFeedback = 25f;
        public static float BornSalesmanQualityMaximumChanceOfPositiveFeedback = 75f;
        public static float BornSalesmanReputationOnSaleBonusMultiplier = 1.5f;
        public static float BornSalesmanSellMultiplierConsignment = 1.1f;
        public static float SuaveSellerSellMultiplierConsignment = 1.1f;
    }
}

/*
 * Unlocks Whitebeard skins based on how a run ends. The base class listens for the client
 * game-over event only between OnBodyRequirementMet and OnBodyRequirementBroken, so CheckEnding is
 * evaluated only while the Whitebeard body requirement holds. Each subclass supplies only
 * Qualifies to pick its endings: PrimeAchievement takes wins other than obliteration and the
 * prismatic trial, and TLSAchievement takes obliteration alone.
 */
using RoR2;
using RoR2.Achievements;

namespace WhitebeardMod.Survivors.Whitebeard.Achievements
{
    // Shared body-requirement and game-over subscription logic for ending-based unlocks.
    public abstract class WhitebeardEndingAchievement : BaseAchievement
    {
        protected abstract bool Qualifies(GameEndingDef ending);

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex("WhitebeardBody");
        }

        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            Run.onClientGameOverGlobal += CheckEnding;
        }

        public override void OnBodyRequirementBroken()
        {
            Run.onClientGameOverGlobal -= CheckEnding;
            base.OnBodyRequirementBroken();
        }

        private void CheckEnding(Run run, RunReport report)
        {
            // The implicit bool test on gameEnding comes first, so Qualifies never receives a null
            // or destroyed ending.
            if (report != null && report.gameEnding && Qualifies(report.gameEnding))
                Grant();
        }
    }

    // identifier is the save key for the unlocked skins and must not change.
    [RegisterAchievement("WhitebeardPrimeVictory", "Skins.Whitebeard.Prime", null, 10u, null)]
    public sealed class PrimeAchievement : WhitebeardEndingAchievement
    {
        public const string identifier = "WhitebeardPrimeVictory";
        public const string reward = "Skins.Whitebeard.Prime";

        protected override bool Qualifies(GameEndingDef ending)
        {
            // Obliteration and prismatic trial are excluded by reference whatever their isWin
            // flag, so obliteration can unlock only the TLS skin.
            return ending.isWin
                && ending != RoR2Content.GameEndings.ObliterationEnding
                && ending != RoR2Content.GameEndings.PrismaticTrialEnding;
        }
    }

    [RegisterAchievement("WhitebeardLastStand", "Skins.Whitebeard.TLS", null, 10u, null)]
    public sealed class TLSAchievement : WhitebeardEndingAchievement
    {
        public const string identifier = "WhitebeardLastStand";
        public const string reward = "Skins.Whitebeard.TLS";

        protected override bool Qualifies(GameEndingDef ending)
        {
            return ending == RoR2Content.GameEndings.ObliterationEnding;
        }
    }
}

/*
 * Shared helpers that render a mission stone's target or award dictionary into a UI Text as a
 * localized, plus-separated sentence.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MissionBaseDialog : MenuBase
{
    protected void updateMissionTarget(Text target, MissionStone ms, string prefix = "")
    {
        target.text = prefix;
        foreach (KeyValuePair<string, int> targetElement in ms.target)
        {
            // The text still equals the prefix only before the first entry, so separators go
            // between entries: prefix "Award: " with two entries gives "Award: A + B.", and an
            // empty dictionary gives "Award: .".
            if (!target.text.Equals(prefix))
            {
                target.text += " + ";
            }
            target.text += App.text("mission_target_" + targetElement.Key, "num", targetElement.Value.ToString());
        }
        target.text += ".";
    }

    protected void updateMissionAward(Text award, MissionStone ms, string prefix = "")
    {
        award.text = prefix;
        foreach (KeyValuePair<string, int> awardElement in ms.award)
        {
            if (!award.text.Equals(prefix))
            {
                award.text += " + ";
            }
            award.text += App.text("mission_award_" + awardElement.Key, "num", awardElement.Value.ToString());
        }
        award.text += ".";
    }
}

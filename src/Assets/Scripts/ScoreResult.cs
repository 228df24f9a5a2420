/*
 * A popup content type that adds nothing to PopupContents.
 */
using UnityEngine;

public class ScoreResult : PopupContents {
}

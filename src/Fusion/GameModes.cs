/*
 * Lists the game modes that can be chosen for play.
 */
namespace Fusion {
  public enum GameMode {
    Normal, Predator, Hoard, Sport, Wraith, Dance
  }
}

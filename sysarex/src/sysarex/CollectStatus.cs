/*
 * Declares the four collected-job states, with fixed numeric values, and the two directions a job
 * can move.
 */
namespace sysarex {
    public enum CollectStatus {
        CollectStatusSend = 0,
        CollectStatusCancel = 1,
        CollectStatusDelete = 2,
        CollectStatusCollect = 3
    }
    public enum CollectJobMoveDirection {
        MoveDirectionDown = 0,
        MoveDirectionUp = 1
    }
}

// Moves focus into a screen that has just arrived: to its element marked data-arrival-focus, or
// else to the screen itself.
export function arrive(element) {
    if (!element) {
        return;
    }
    const target = element.querySelector("[data-arrival-focus]:not([data-arrival-focus='false'])");
    if (target) {
        target.focus({ preventScroll: true });
        return;
    }
    element.tabIndex = -1;
    element.focus({ preventScroll: true });
}

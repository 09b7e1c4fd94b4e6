// Places a popup under its anchor element, or at a point, kept inside the window, and takes the
// focus; gives it back to where it was on release.
const before = new WeakMap();

export function place(popup, anchorId, x, y) {
    before.set(popup, document.activeElement);
    const anchor = anchorId ? document.getElementById(anchorId) : null;
    if (anchor) {
        const box = anchor.getBoundingClientRect();
        x = box.left;
        y = box.bottom;
    }
    const size = popup.getBoundingClientRect();
    const left = Math.max(0, Math.min(x, window.innerWidth - size.width));
    const top = y + size.height > window.innerHeight && anchor
        ? Math.max(0, anchor.getBoundingClientRect().top - size.height)
        : Math.max(0, Math.min(y, window.innerHeight - size.height));
    popup.style.left = `${left}px`;
    popup.style.top = `${top}px`;
    popup.style.visibility = "visible";
    popup.focus({ preventScroll: true });
}

export function release(popup) {
    const focused = before.get(popup);
    before.delete(popup);
    const now = document.activeElement;
    if (focused && focused.isConnected && (!now || now === document.body || popup.contains(now))) {
        focused.focus({ preventScroll: true });
    }
}

// Lays a popup under its anchor, or over it when the window has no room below.
export function place(popup, anchor) {
    const room = anchor.getBoundingClientRect();
    const height = popup.offsetHeight;
    const below = room.bottom + height <= window.innerHeight || room.top < height;
    popup.style.left = `${Math.min(room.left, window.innerWidth - popup.offsetWidth)}px`;
    popup.style.top = `${below ? room.bottom : room.top - height}px`;
    popup.style.minWidth = `${room.width}px`;
}
